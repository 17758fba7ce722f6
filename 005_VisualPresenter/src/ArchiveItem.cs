/*
 * Wraps a media file path as a list entry: its extension fixes a category, and the constructor
 * picks a thumbnail from that category, either a shared icon from MainWindow or a 90-pixel-wide
 * preview decoded from the image itself. Other methods open the file in an outside program, load
 * the full image, or write an edited image back over the same path. A path-less subclass shows a
 * rendered "no items" text tile instead.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Interop;
using Common;
using VisualPresenter.Properties;
using System.Windows.Automation;

namespace VisualPresenter {
    public class ArchiveItem : ViewModelBase {
        private string _mediaFilePath;
        public string MediaFilePath {
            get { return _mediaFilePath; }
        }
        public string Title {
            get;
            set;
        }
        public ImageSource Thumbnail {
            get;
            set;
        }
        public FileCategory Category {
            // The dot is stripped and the rest lowercased, so "Photo.JPG" gives "jpg" and maps to
            // Image; a null path or an unmapped extension gives Unknown.
            get {
                if (_mediaFilePath != null) {
                    var ext = Path.GetExtension(_mediaFilePath).Substring(1).ToLower();
                    if (FileCategoryMapping.ContainsKey(ext)) return FileCategoryMapping[ext];
                }
                return FileCategory.Unknown;
            }
        }
        /// <summary>
        /// Keys carry no leading dot and must be lowercase to match the lookup in Category.
        /// </summary>
        private Dictionary<string, FileCategory> FileCategoryMapping = new Dictionary<string, FileCategory>() {
            { "pdf", FileCategory.Document },
            { "wmv", FileCategory.Video },
            { "mp4", FileCategory.Video },
            { "jpg", FileCategory.Image },
            { "png", FileCategory.Image },
            { "tif", FileCategory.Image },
            { "bmp", FileCategory.Image },
            { "gif", FileCategory.Image },
        };

        /// <summary>
        /// Leaves the path null, so Category reports Unknown.
        /// </summary>
        public ArchiveItem() {
        }
        public ArchiveItem(string filePath) {
            _mediaFilePath = filePath;
            Title = Path.GetFileName(filePath);
            // Category reads _mediaFilePath, so the path must be set before this switch.
            switch (Category) {
                case FileCategory.Document:
                    Thumbnail = MainWindow.AdobeIcon;
                    break;
                case FileCategory.Video:
                    Thumbnail = MainWindow.VideoIcon;
                    break;
                case FileCategory.Image:
                    Thumbnail = GetThumbnail(90);
                    break;
                default:
                    Thumbnail = null;
                    break;
            }
        }

        public void OpenExternalViewer() {
            if (_mediaFilePath != null) {
                try {
                    // The program path is relative to the current directory; on any failure the
                    // file is opened by the shell instead, and a second failure is silently
                    // swallowed.
                    System.Diagnostics.Process.Start("runtime\\knotester.exe", $"nwjs --archiveManager --file=\"{_mediaFilePath}\"");
                } catch {
                    try {
                        System.Diagnostics.Process.Start(_mediaFilePath);
                    } catch {
                    }
                }
            }
        }

        public BitmapSource LoadImageFile() {
            try {
                // Any load error yields null, so callers must check for it.
                return BitmapSourceHelper.LoadImageFile(_mediaFilePath);
            } catch { return null; }
        }
        public BitmapSource GetThumbnail(int width) {
            var bi = new BitmapImage();
            bi.BeginInit();
            // Only the width is set, so the height scales to keep the aspect ratio.
            bi.DecodePixelWidth = width;
            // OnLoad reads the whole file during EndInit, and Freeze then lets the bitmap cross
            // threads.
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.UriSource = new Uri(_mediaFilePath, UriKind.Absolute);
            bi.EndInit();
            bi.Freeze();
            return bi;
        }
        public void Update(BitmapSource newImage) {
            // The original file is overwritten in the format named by its own extension.
            DocumentHelpers.SaveImage(newImage, _mediaFilePath, Path.GetExtension(_mediaFilePath).Substring(1).ToLower(), true);
        }
    }

    public class DummyArchiveItem : ArchiveItem {
        public DummyArchiveItem() {
            // The 90-pixel width matches the width used for image thumbnails.
            var grid = new Grid() { Width = 90, Height = 70 };
            grid.Children.Add(new TextBlock() { Text = Resources.Message_NoItems, FontSize = 13, Foreground = new SolidColorBrush(Colors.White), HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center });
            Thumbnail = BitmapSourceHelper.LoadFromVisual(grid);
        }
    }
}
