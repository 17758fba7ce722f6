/*
 * Detects motion by comparing each grayscale frame with the one before it, and invokes a callback
 * when more than ten percent of the picture has changed. Each call to Detect keeps the current
 * frame as the reference for the next call. After a trigger the reference is dropped, so the
 * following frame only sets a new reference and cannot trigger.
 */
using AForge.Imaging;
using AForge.Imaging.Filters;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;

namespace VisualPresenter
{
    class MotionDetector : DependencyObject
    {
        // Filters configuration
        private IFilter grayscaleFilter = Grayscale.CommonAlgorithms.BT709;
        private Difference differenceFilter = new Difference();
        /// <summary>
        /// Difference values below 15 become black and the rest become white, so small brightness
        /// changes from noise are ignored.
        /// </summary>
        private Threshold thresholdFilter = new Threshold(15);
        private Dilatation dilatationFilter = new Dilatation();
        private IFilter erosionFilter = new Erosion();

        private Bitmap backgroundFrame;

        public void Detect(Bitmap frame, Action callback)
        {
            // ProcessFrame returns a whole percentage, so the change must reach 11 percent to fire
            // the callback.
            if (ProcessFrame(frame) > 10)
            {
                backgroundFrame.Dispose();
                backgroundFrame = null;

                callback.Invoke();
            }
        }

        int ProcessFrame(Bitmap image)
        {
            if (backgroundFrame == null)
            {
                backgroundFrame = grayscaleFilter.Apply(image);
                return 0;
            }
            else
            {            
                // overlay video frame
                var grayFrame = grayscaleFilter.Apply(image);
                differenceFilter.OverlayImage = backgroundFrame;

                int whitePixels;
                using (var temp = differenceFilter.Apply(grayFrame))
                {
                    // lock it
                    BitmapData tempData = temp.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                    // apply threshold filter
                    thresholdFilter.ApplyInPlace(tempData);
                    // apply erosion filter
                    using (var canvas = erosionFilter.Apply(tempData))
                    {
                        // Erosion first removes isolated white specks, so only connected regions
                        // of change are counted.
                        whitePixels = CalculateWhitePixels(canvas);
                    }
                    // unlock image
                    temp.UnlockBits(tempData);
                }

                // keep the image
                backgroundFrame.Dispose();
                backgroundFrame = grayFrame;

                // This is the integer percentage of changed pixels. For example, a 640x480 frame
                // with 40000 white pixels gives 4000000 / 307200 = 13.
                return (whitePixels * 100 / (image.Width * image.Height));
            }
        }

        int CalculateWhitePixels(Bitmap image)
        {
            // lock it
            BitmapData objectsData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            // get image dimension
            int width = objectsData.Width;
            int height = objectsData.Height;
            int stride = objectsData.Stride;

            int whitePixels = 0;

            byte[] pixels = new byte[stride * height];

            // copy image data
            Marshal.Copy(objectsData.Scan0, pixels, 0, stride * height);

            // for each line
            for (int y = 0, pixelOffset = 0; y < height; y++)
            {
                // for each pixel
                for (int x = 0; x < width; x++, pixelOffset++)
                {
                    // After thresholding, pixels are 0 or 255. The top bit is set for values of
                    // 128 or more.
                    if ((pixels[pixelOffset] >> 7) == 1)// pixel is white, divide pixel value by 128 to determine this
                        whitePixels++;// calculate white pixels
                }

                // Skips the padding bytes at the end of each row, so the offset lands on the first
                // pixel of the next row.
                pixelOffset += (stride - width);
            }

            image.UnlockBits(objectsData);

            return whitePixels;
        }
    }
}
