/*
 * Maps a slider value z to the zoom scale z²+1 and maps back with √(s−1), so z = 0 gives scale 1
 * and z ≈ 1.732 gives scale 4.
 */
namespace DotCamViewer
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(double), typeof(double))]
    internal class ZoomScaleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Math.Pow((double)value, 2) + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Math.Sqrt((double)value - 1);
        }
    }
}
