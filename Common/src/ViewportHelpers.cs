using System;
using System.Windows;
using System.Windows.Media;

namespace Common
{
    public static class ViewportHelpers
    {
        /// <summary>
        /// The scale that fits content into available for the stretch, as a Viewbox does; an
        /// infinite side follows the other one.
        /// </summary>
        public static Size ComputeScaleFactor(Size available, Size content, Stretch stretch)
        {
            double scaleX = 1.0, scaleY = 1.0;
            bool constrainedWidth = !double.IsPositiveInfinity(available.Width);
            bool constrainedHeight = !double.IsPositiveInfinity(available.Height);
            if (stretch != Stretch.None && (constrainedWidth || constrainedHeight))
            {
                scaleX = content.Width == 0 ? 0.0 : available.Width / content.Width;
                scaleY = content.Height == 0 ? 0.0 : available.Height / content.Height;
                if (!constrainedWidth)
                    scaleX = scaleY;
                else if (!constrainedHeight)
                    scaleY = scaleX;
                else if (stretch == Stretch.Uniform)
                    scaleX = scaleY = Math.Min(scaleX, scaleY);
                else if (stretch == Stretch.UniformToFill)
                    scaleX = scaleY = Math.Max(scaleX, scaleY);
            }
            return new Size(scaleX, scaleY);
        }
    }
}
