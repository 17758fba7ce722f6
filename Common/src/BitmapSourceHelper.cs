using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Common
{
    public static class BitmapSourceHelper
    {
        /// <summary>
        /// Renders an element that is in no visual tree at its desired size.
        /// </summary>
        public static BitmapSource LoadFromVisual(UIElement element)
        {
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(element.DesiredSize));
            element.UpdateLayout();
            var bitmap = new RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(element.DesiredSize.Width)),
                Math.Max(1, (int)Math.Ceiling(element.DesiredSize.Height)), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Reads the whole file at once, so no handle stays open.
        /// </summary>
        public static BitmapSource LoadImageFile(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// The format is a lowercase extension without a dot (jpg, png, tif, bmp, gif, pdf). An
        /// unknown format writes nothing and returns false.
        /// </summary>
        public static bool SaveToImageFile(BitmapSource image, string fileName, string format)
        {
            BitmapEncoder encoder;
            switch (format)
            {
                case "jpg": encoder = new JpegBitmapEncoder(); break;
                case "png": encoder = new PngBitmapEncoder(); break;
                case "tif": encoder = new TiffBitmapEncoder(); break;
                case "bmp": encoder = new BmpBitmapEncoder(); break;
                case "gif": encoder = new GifBitmapEncoder(); break;
                case "pdf":
                    SaveToPdf(image, fileName);
                    return true;
                default:
                    return false;
            }
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(stream);
            }
            return true;
        }

        // One A4 page, landscape for a wide image; the image is fitted keeping its aspect ratio
        // (never scaled up, pixels read as points) and centred.
        private static void SaveToPdf(BitmapSource image, string fileName)
        {
            using (var png = new MemoryStream())
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(png);
                png.Position = 0;

                var pdf = new PdfDocument();
                var page = pdf.AddPage();
                page.Size = PageSize.A4;
                page.Orientation = image.PixelWidth > image.PixelHeight ? PageOrientation.Landscape : PageOrientation.Portrait;
                double pageWidth = page.Width.Point, pageHeight = page.Height.Point;
                double scale = Math.Min(1, Math.Min(pageWidth / image.PixelWidth, pageHeight / image.PixelHeight));
                double width = image.PixelWidth * scale, height = image.PixelHeight * scale;
                using (var ximage = XImage.FromStream(png))
                {
                    using (var gfx = XGraphics.FromPdfPage(page))
                    {
                        gfx.DrawImage(ximage, (pageWidth - width) / 2, (pageHeight - height) / 2, width, height);
                    }
                    pdf.Save(fileName);
                }
            }
        }

        /// <summary>
        /// Converts to a System.Drawing bitmap; premultiplied gives a premultiplied-alpha bitmap.
        /// </summary>
        public static System.Drawing.Bitmap BitmapFromSource(BitmapSource bitmapSource, bool premultiplied)
        {
            var convertedBitmap = new FormatConvertedBitmap();
            convertedBitmap.BeginInit();
            convertedBitmap.Source = bitmapSource;
            // Bgra32 (Pbgra32) matches the byte layout of Format32bppArgb (PArgb) in memory, so
            // pixels are copied straight across.
            convertedBitmap.DestinationFormat = premultiplied ? PixelFormats.Pbgra32 : PixelFormats.Bgra32;
            convertedBitmap.EndInit();

            var format = premultiplied ? System.Drawing.Imaging.PixelFormat.Format32bppPArgb : System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            var bitmap = new System.Drawing.Bitmap(convertedBitmap.PixelWidth, convertedBitmap.PixelHeight, format);
            var data = bitmap.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, format);
            // Copying uses the destination stride, since System.Drawing may pad each row.
            convertedBitmap.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
            bitmap.UnlockBits(data);

            return bitmap;
        }

        /// <summary>
        /// A stream holding an enhanced metafile of the bitmap, left open at its end for the caller.
        /// </summary>
        public static MemoryStream MakeMetafileStream(System.Drawing.Bitmap image)
        {
            System.Drawing.Graphics graphics = null;
            System.Drawing.Imaging.Metafile mf = null;
            var ms = new MemoryStream();
            try
            {
                // The metafile borrows the bitmap's device context only for its reference resolution.
                using (graphics = System.Drawing.Graphics.FromImage(image))
                {
                    var hdc = graphics.GetHdc();
                    mf = new System.Drawing.Imaging.Metafile(ms, hdc);
                    graphics.ReleaseHdc(hdc);
                }

                using (graphics = System.Drawing.Graphics.FromImage(mf))
                {
                    graphics.DrawImage(image, 0, 0);
                }
            }
            finally
            {
                if (graphics != null)
                    graphics.Dispose();
                // Disposing the metafile completes its recording into the stream.
                if (mf != null)
                    mf.Dispose();
            }
            return ms;
        }
    }
}
