using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Common;
using TouchFusion.WritingPad;

namespace ArchiveManager
{
    /// <summary>
    /// Lists the archive's files and opens the selected one: an image on a writing pad page,
    /// anything else in its default program.
    /// </summary>
    public class ArchiveController : ViewModelBase
    {
        // The folders the viewer saves into under the archive root.
        private static readonly string[] Folders = { "Images", "Videos", "Documents" };
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };

        private readonly string _archiveRoot;
        private ICommand _exitCommand;
        private FileInfo _selectedFile;

        public ArchiveController(string archiveRoot)
        {
            _archiveRoot = archiveRoot;
        }

        public ObservableCollection<FileInfo> Files { get; } = new ObservableCollection<FileInfo>();

        public ICommand ExitCommand
        {
            get { return _exitCommand; }
            set { SetField(ref _exitCommand, value); }
        }

        public FileInfo SelectedFile
        {
            get { return _selectedFile; }
            set
            {
                if (SetField(ref _selectedFile, value) && value != null)
                {
                    Open(value);
                }
            }
        }

        /// <summary>
        /// The pad whose page shows the selected image; it keeps its drawing mode from image to image.
        /// </summary>
        public WritingPadController ViewerController { get; } = new WritingPadController();

        /// <summary>
        /// Lists the files of the three folders, newest first. Index.Dat is the file name counter,
        /// not an archived file.
        /// </summary>
        public void Refresh()
        {
            SelectedFile = null;
            ViewerController.ClearDocumentPages();
            Files.Clear();
            foreach (FileInfo file in Folders
                .Select(x => new DirectoryInfo(Path.Combine(_archiveRoot, x)))
                .Where(x => x.Exists)
                .SelectMany(x => x.GetFiles())
                .Where(x => !x.Name.Equals("Index.Dat", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.LastWriteTime))
            {
                Files.Add(file);
            }
        }

        private void Open(FileInfo file)
        {
            ViewerController.ClearDocumentPages();
            if (!ImageExtensions.Contains(file.Extension.ToLowerInvariant()))
            {
                Process.Start(file.FullName);
                return;
            }

            BitmapSource image = BitmapSourceHelper.LoadImageFile(file.FullName);
            ViewerController.AddImage(image, new Point(0, 0), ImageElement.DefaultImageSize(image));
        }
    }
}
