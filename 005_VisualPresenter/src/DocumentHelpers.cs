/*
 * Writes a WPF BitmapSource to disk, either through a WPF bitmap encoder or as a single A4 page in
 * a PdfSharp document. The format string selects the path. WritePdfPage is public, so callers can
 * append pages to their own PdfDocument, and SaveToPdf wraps it for the one-page case.
 */
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using Common;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace VisualPresenter
{
    public class DocumentHelpers
    {
        /// <summary>
        /// The format must match exactly, in lower case and without a dot. Any other string returns
        /// false and writes nothing. pdfLandscape only matters for "pdf", and FileMode.Create
        /// overwrites an existing file.
        /// </summary>
        public static bool SaveImage(BitmapSource image, string fileName, string format, bool pdfLandscape)
        {
            BitmapEncoder encoder = null;
            switch (format)
            {
                case "jpg":
                    encoder = new JpegBitmapEncoder();
                    break;
                case "png":
                    encoder = new PngBitmapEncoder();
                    break;
                case "tif":
                    encoder = new TiffBitmapEncoder();
                    break;
                case "bmp":
                    encoder = new BmpBitmapEncoder();
                    break;
                case "gif":
                    encoder = new GifBitmapEncoder();
                    break;
                case "pdf":
                    SaveToPdf(image, fileName, pdfLandscape);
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

        public static void WritePdfPage(PdfDocument pdf, BitmapSource bitmapSource, bool landscape)
        {
            var pdfPage = pdf.AddPage();
            pdfPage.Size = PageSize.A4;
            pdfPage.Orientation = landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
            // The image goes through a System.Drawing bitmap, which is saved as PNG into memory so
            // PdfSharp can load it as an XImage.
            using (var bitmap = BitmapSourceHelper.BitmapFromSource(bitmapSource, false))
            {
                var png = new MemoryStream();
                bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                using (var image = XImage.FromStream(png))
                {
                    using (var gfx = XGraphics.FromPdfPage(pdfPage))
                    {
                        double width, height;
                        // Bitmaps smaller than the page in both directions are drawn at one point
                        // per pixel. Larger ones are scaled to fit while keeping their aspect
                        // ratio. Example for portrait A4, about 595x842 points: a 1600x900 bitmap
                        // has a ratio of about 1.778, so tmpHeight is about 334.7, which is below
                        // 842. The width becomes 595, the height about 334.7, and the top edge
                        // (842-334.7)/2 is truncated to 253.
                        if (bitmap.Width < pdfPage.Width.Point && bitmap.Height < pdfPage.Height.Point)
                        {
                            width = bitmap.Width;
                            height = bitmap.Height;
                        }
                        else
                        {
                            var ratio = 1.0 * bitmap.Width / bitmap.Height;
                            var tmpHeight = pdfPage.Width.Point / ratio;
                            if (tmpHeight < pdfPage.Height.Point)
                            {
                                width = pdfPage.Width.Point;
                                height = width / ratio;
                            }
                            else
                            {
                                // The image is too tall to fit at full page width, so the page
                                // height limits it and the width follows from the ratio.
                                height = pdfPage.Height.Point;
                                width = height * ratio;
                            }
                        }

                        // Position and size are truncated to whole points by the int casts.
                        gfx.DrawImage(image, new XRect((int)((pdfPage.Width.Point - width) / 2), 
                            (int)((pdfPage.Height.Point - height) / 2), (int)width, (int)height));
                    }
                }
            }
        }

        /// <summary>
        /// Always starts a new document, so any existing file at fileName is replaced with a single
        /// page.
        /// </summary>
        private static void SaveToPdf(BitmapSource bitmapSource, string fileName, bool landscape)
        {
            var pdf = new PdfDocument();
            WritePdfPage(pdf, bitmapSource, landscape);
            pdf.Save(fileName);
        }
    }
}
