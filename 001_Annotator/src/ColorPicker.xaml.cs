/*
 * Builds a palette of 48 swatches and lets the user pick a colour and a line thickness for one
 * drawing tool, writing the picks into the DrawingConfig passed to SetConfig. SetConfig has to run
 * before a swatch is clicked or the slider moves, because both handlers write into that config. It
 * also decides whether the tool is filled, which chooses the starting colour and hides the slider.
 * A swatch click updates the preview and raises SelectedColorChanged with the old and new colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Common;

namespace Annotator
{
    /// <summary>
    /// Settings of one drawing tool: a palette of colours and, for lines, the thickness.
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<ColorHSV>), typeof(ColorPicker));
        public event RoutedPropertyChangedEventHandler<ColorHSV> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private DrawingConfig _config;
        private bool _filled;
        private ColorHSV _selectedColor;

        public ColorPicker()
        {
            InitializeComponent();
            // 12 hues in three shades, then greys from black to white.
            for (int row = 0; row < 4; row++)
            {
                for (int i = 0; i < 12; i++)
                {
                    // Rows 0 to 2 are hues 0 to 330 in 30-degree steps at full colour, half
                    // saturation and 0.6 value; row 3 keeps saturation 0 and runs value from 0 to
                    // 1 in elevenths, so i = 11 is white.
                    ColorHSV color = row == 3 ? new ColorHSV(0, 0, i / 11.0) : new ColorHSV(i * 30, row == 1 ? 0.5 : 1, row == 2 ? 0.6 : 1);
                    // The colour travels in Tag so the click handler reads it straight back from
                    // the swatch.
                    Border swatch = new Border() { Background = new SolidColorBrush(color.Color), Margin = new Thickness(1), Tag = color };
                    swatch.MouseLeftButtonDown += Swatch_MouseLeftButtonDown;
                    palette.Children.Add(swatch);
                }
            }
        }

        public void SetConfig(DrawingConfig config, CanvasDrawingMode mode)
        {
            // Stored before the slider is set below, since setting its value can raise
            // ValueChanged, whose handler writes into this config.
            _config = config;
            // Filled shapes are drawn in their fill colour and have no line to thicken; text has no line either.
            _filled = mode == CanvasDrawingMode.FilledRectangle || mode == CanvasDrawingMode.FilledEllipse;
            // A filled tool starts from its fill colour, any other from its pen colour.
            _selectedColor = new ColorHSV(_filled ? config.FillColor : config.PenColor);
            current.Fill = new SolidColorBrush(_selectedColor.Color);
            thicknessSlider.Visibility = _filled || mode == CanvasDrawingMode.Texting ? Visibility.Collapsed : Visibility.Visible;
            // Set even while hidden, so the slider always shows the config's thickness.
            thicknessSlider.Value = config.PenThickness;
        }

        private void Swatch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ColorHSV oldColor = _selectedColor;
            _selectedColor = (ColorHSV)((Border)sender).Tag;
            current.Fill = new SolidColorBrush(_selectedColor.Color);
            if (_filled)
                _config.FillColor = _selectedColor.Color;
            // Raised on every click, also when the same swatch is chosen again.
            RaiseEvent(new RoutedPropertyChangedEventArgs<ColorHSV>(oldColor, _selectedColor, SelectedColorChangedEvent));
        }

        private void ThicknessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Each move of the slider writes straight into the config object held since SetConfig.
            _config.PenThickness = e.NewValue;
        }
    }
}
