// Stands in for the AForge.NET imaging filters (AForge.Imaging): the few filters the motion detector calls,
// doing their pixel work on System.Drawing bitmaps. Results are 8 bpp indexed images with a gray palette.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging
{
    public interface IFilter
    {
        Bitmap Apply(Bitmap image);
        Bitmap Apply(BitmapData imageData);
    }
}

namespace AForge.Imaging.Filters
{
    // A filter that makes a new 8 bpp grayscale image of the source's size.
    public abstract class BaseFilter : IFilter
    {
        public Bitmap Apply(Bitmap image)
        {
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);
            try { return Apply(data); }
            finally { image.UnlockBits(data); }
        }

        public Bitmap Apply(BitmapData imageData)
        {
            int width = imageData.Width, height = imageData.Height;
            Bitmap result = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = result.Palette;
            for (int i = 0; i < palette.Entries.Length; i++)
                palette.Entries[i] = Color.FromArgb(i, i, i);
            result.Palette = palette;

            BitmapData resultData = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            byte[] dst = new byte[resultData.Stride * height];
            Process(Read(imageData), imageData.Stride, Image.GetPixelFormatSize(imageData.PixelFormat) / 8, dst, resultData.Stride, width, height);
            Marshal.Copy(dst, 0, resultData.Scan0, dst.Length);
            result.UnlockBits(resultData);
            return result;
        }

        protected abstract void Process(byte[] src, int srcStride, int pixelSize, byte[] dst, int dstStride, int width, int height);

        internal static byte[] Read(BitmapData data)
        {
            byte[] bytes = new byte[data.Stride * data.Height];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            return bytes;
        }

        // Each pixel takes the minimum or maximum of its 3x3 neighbourhood inside the image.
        internal static void Neighbourhood(byte[] src, int srcStride, byte[] dst, int dstStride, int width, int height, bool maximum)
        {
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int value = maximum ? 0 : 255;
                    for (int ny = Math.Max(y - 1, 0); ny <= Math.Min(y + 1, height - 1); ny++)
                        for (int nx = Math.Max(x - 1, 0); nx <= Math.Min(x + 1, width - 1); nx++)
                            value = maximum ? Math.Max(value, src[ny * srcStride + nx]) : Math.Min(value, src[ny * srcStride + nx]);
                    dst[y * dstStride + x] = (byte)value;
                }
        }
    }

    // Colour (24 or 32 bpp, blue first) to grayscale with the given weights.
    public class Grayscale : BaseFilter
    {
        public static class CommonAlgorithms
        {
            public static readonly Grayscale BT709 = new Grayscale(0.2125, 0.7154, 0.0721);
        }

        private readonly double red, green, blue;

        public Grayscale(double cr, double cg, double cb)
        {
            red = cr;
            green = cg;
            blue = cb;
        }

        protected override void Process(byte[] src, int srcStride, int pixelSize, byte[] dst, int dstStride, int width, int height)
        {
            for (int y = 0; y < height; y++)
                for (int x = 0, s = y * srcStride; x < width; x++, s += pixelSize)
                    dst[y * dstStride + x] = (byte)(red * src[s + 2] + green * src[s + 1] + blue * src[s]);
        }
    }

    // Absolute difference of an 8 bpp image and the overlay image of the same size.
    public class Difference : BaseFilter
    {
        public Bitmap OverlayImage { get; set; }

        protected override void Process(byte[] src, int srcStride, int pixelSize, byte[] dst, int dstStride, int width, int height)
        {
            // The overlay's size and format are not checked here. AForge's Difference throws when
            // the overlay is missing or differs from the source in size or format.
            BitmapData overlayData = OverlayImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            byte[] overlay = Read(overlayData);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    dst[y * dstStride + x] = (byte)Math.Abs(src[y * srcStride + x] - overlay[y * overlayData.Stride + x]);
            OverlayImage.UnlockBits(overlayData);
        }
    }

    // Pixels at or above the threshold become white (255), the others black.
    public class Threshold
    {
        private readonly int threshold;

        public Threshold(int threshold)
        {
            this.threshold = threshold;
        }

        /// <summary>
        /// The pixel format is not checked, so each byte is treated as one pixel. AForge's
        /// Threshold throws for images that are not grayscale.
        /// </summary>
        public void ApplyInPlace(BitmapData imageData)
        {
            byte[] pixels = BaseFilter.Read(imageData);
            for (int y = 0; y < imageData.Height; y++)
                for (int x = 0, i = y * imageData.Stride; x < imageData.Width; x++, i++)
                    pixels[i] = (byte)(pixels[i] >= threshold ? 255 : 0);
            Marshal.Copy(pixels, 0, imageData.Scan0, pixels.Length);
        }
    }

    // 3x3 minimum of an 8 bpp image.
    public class Erosion : BaseFilter
    {
        /// <summary>
        /// Takes one byte per pixel and ignores pixelSize, so the source must be 8 bpp, and the
        /// result is always a new 8 bpp image. AForge's Erosion and Dilatation also take colour
        /// images and keep the source's pixel format.
        /// </summary>
        protected override void Process(byte[] src, int srcStride, int pixelSize, byte[] dst, int dstStride, int width, int height)
            => Neighbourhood(src, srcStride, dst, dstStride, width, height, false);
    }

    // 3x3 maximum of an 8 bpp image.
    public class Dilatation : BaseFilter
    {
        protected override void Process(byte[] src, int srcStride, int pixelSize, byte[] dst, int dstStride, int width, int height)
            => Neighbourhood(src, srcStride, dst, dstStride, width, height, true);
    }
}
