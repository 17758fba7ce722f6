using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace TouchFusion.WritingPad
{
    /// <summary>
    /// A transparent window over the whole screen to draw on the desktop with a pen. Pointer mode
    /// lets clicks through to the desktop while the ink stays shown. In screen recording mode the
    /// owner (the recording bar) closes it, so it shows no Close button.
    /// </summary>
    public class DesktopMarker : Window
    {
        // Nearly clear, so the surface still takes the pen; a clear surface lets input through.
        private static readonly Brush DrawingSurface = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));

        private readonly InkCanvas _inkCanvas = new InkCanvas { Background = DrawingSurface };
        private readonly TouchButton _closeButton;

        public DesktopMarker()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            Left = 0;
            Top = 0;
            Width = SystemParameters.PrimaryScreenWidth;
            Height = SystemParameters.PrimaryScreenHeight;

            _inkCanvas.DefaultDrawingAttributes = new DrawingAttributes { Color = Colors.Red, Width = 3, Height = 3, FitToCurve = true };

            StackPanel tools = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Background = Brushes.White
            };
            tools.Children.Add(Tool("Pen", () =>
            {
                _inkCanvas.Background = DrawingSurface;
                _inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            }));
            tools.Children.Add(Tool("Pointer", () =>
            {
                _inkCanvas.Background = null;
                _inkCanvas.EditingMode = InkCanvasEditingMode.None;
            }));
            tools.Children.Add(Tool("Clear", () => _inkCanvas.Strokes.Clear()));
            tools.Children.Add(_closeButton = Tool("Close", Close));

            Content = new Grid { Children = { _inkCanvas, tools } };
        }

        public bool ScreenRecordingMode { get; set; }

        protected override void OnSourceInitialized(EventArgs e)
        {
            _closeButton.Visibility = ScreenRecordingMode ? Visibility.Collapsed : Visibility.Visible;
            base.OnSourceInitialized(e);
        }

        private static TouchButton Tool(string name, Action action)
        {
            TouchButton button = new TouchButton { Content = name, Margin = new Thickness(2) };
            button.Click += (s, e) => action();
            return button;
        }
    }
}
