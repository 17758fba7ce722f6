/*
 * Builds a 180-wide panel in code with eight colour buttons, seven thickness dots, a Fill check
 * box and seven font-size buttons, stacked in that order. Each button writes one value into the
 * DrawingConfig that SetConfig last gave it, so listeners on that config see the change at once.
 * Until SetConfig is called, clicks change nothing. SetConfig also decides which rows show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TouchFusion.WritingPad
{
    /// <summary>
    /// Colour, thickness, fill and font size choices that edit a DrawingConfig in place.
    /// </summary>
    public class ColorPicker : UserControl
    {
        private static readonly Color[] PenColors = { Colors.Red, Colors.LimeGreen, Colors.RoyalBlue, Colors.Orange, Colors.Yellow, Colors.DarkViolet, Colors.White, Colors.Black };
        private static readonly double[] Thicknesses = { 2, 3, 5, 7, 9, 11, 13 };
        private static readonly double[] FontSizes = { 18, 24, 36, 48, 64, 72, 96 };

        private readonly WrapPanel _thicknessItems = new WrapPanel();
        private readonly WrapPanel _fontSizeItems = new WrapPanel();
        private readonly CheckBox _fillCheckBox = new CheckBox { Content = "Fill", Margin = new Thickness(2) };
        private DrawingConfig _config;

        public ColorPicker()
        {
            WrapPanel colorItems = new WrapPanel();
            foreach (Color color in PenColors)
                colorItems.Children.Add(Item(new Rectangle { Width = 24, Height = 24, Fill = new SolidColorBrush(color) }, x => x.PenColor = color));
            // Each thickness is drawn as a black dot of that diameter, so 13 gives a 13×13
            // ellipse.
            foreach (double thickness in Thicknesses)
                _thicknessItems.Children.Add(Item(new Ellipse { Width = thickness, Height = thickness, Fill = Brushes.Black }, x => x.PenThickness = thickness));
            // A font-size button shows the bare number as its content.
            foreach (double fontSize in FontSizes)
                _fontSizeItems.Children.Add(Item(fontSize, x => x.FontSize = fontSize));
            // An indeterminate check state counts as unchecked here.
            _fillCheckBox.Click += (s, e) => { if (_config != null) _config.IsFill = _fillCheckBox.IsChecked.GetValueOrDefault(); };

            Content = new StackPanel { Width = 180, Children = { colorItems, _thicknessItems, _fillCheckBox, _fontSizeItems } };
        }

        /// <summary>
        /// Edits the config from now on. With fillOnly only the colour applies; the fill option
        /// shows when showFill is set, the font sizes for a text config.
        /// </summary>
        public void SetConfig(DrawingConfig config, bool fillOnly, bool showFill)
        {
            _config = config;
            // A text config hides the thickness row even without fillOnly, and fillOnly hides it
            // for every config.
            _thicknessItems.Visibility = fillOnly || config is TextInputConfig ? Visibility.Collapsed : Visibility.Visible;
            _fillCheckBox.Visibility = showFill ? Visibility.Visible : Visibility.Collapsed;
            // Setting IsChecked in code raises no Click, so showing the new config's value does
            // not write it back.
            _fillCheckBox.IsChecked = config.IsFill;
            _fontSizeItems.Visibility = config is TextInputConfig ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The config is read when the button is clicked, not when it is built, so a later
        /// SetConfig sends every existing button to the new config.
        /// </summary>
        private Button Item(object content, Action<DrawingConfig> apply)
        {
            Button button = new Button { Content = content, Width = 36, Height = 36, Margin = new Thickness(2) };
            button.Click += (s, e) =>
            {
                if (_config != null)
                    apply(_config);
            };
            return button;
        }
    }
}
