using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace TouchFusion.WritingPad
{
    /// <summary>
    /// Shows the current page of the WritingPadController that is its DataContext, under a row of
    /// tools: one choice per drawing mode and a colour picker on the current mode's config.
    /// </summary>
    public class WritingPadView : UserControl
    {
        private readonly StackPanel _tools = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly ToggleButton _colorButton = new TouchToggleButton { Content = "Colour" };
        private readonly ColorPicker _colorPicker = new ColorPicker();
        private WritingPadController _controller;

        public WritingPadView()
        {
            foreach (DrawingMode mode in Enum.GetValues(typeof(DrawingMode)))
            {
                RadioButton button = new RadioButton { Content = mode.ToString(), Tag = mode, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4) };
                button.Click += (s, e) => _controller.CurrentDrawingContext = new DrawingModeContext(mode, null);
                _tools.Children.Add(button);
            }
            Popup palette = new Popup { Child = new Border { Background = Brushes.White, Child = _colorPicker }, PlacementTarget = _colorButton };
            palette.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = _colorButton });
            _tools.Children.Add(_colorButton);
            _tools.Children.Add(palette);

            ContentControl page = new ContentControl();
            page.SetBinding(ContentProperty, new Binding("CurrentPage.RootCanvas"));
            DockPanel.SetDock(_tools, Dock.Top);
            Content = new DockPanel { Children = { _tools, page } };
            DataContextChanged += WritingPadView_DataContextChanged;
        }

        /// <summary>
        /// False hides the tool row, for a host that shows tools of its own.
        /// </summary>
        public bool ShowTools
        {
            get { return _tools.Visibility == Visibility.Visible; }
            set { _tools.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private void WritingPadView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_controller != null)
                _controller.PropertyChanged -= Controller_PropertyChanged;
            _controller = DataContext as WritingPadController;
            if (_controller != null)
            {
                _controller.PropertyChanged += Controller_PropertyChanged;
                Controller_PropertyChanged(_controller, null);
            }
        }

        /// <summary>
        /// Marks the controller's mode, also when it was set elsewhere, and points the colour
        /// picker at the config input draws with.
        /// </summary>
        private void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DrawingMode mode = _controller.CurrentDrawingContext.DrawingMode;
            foreach (object child in _tools.Children)
                if (child is RadioButton button)
                    button.IsChecked = (DrawingMode)button.Tag == mode;
            _colorButton.IsEnabled = mode != DrawingMode.Pointer;
            _colorPicker.SetConfig(_controller.CurrentDrawingConfig, false, _controller.CurrentDrawingConfig is AutoShapeConfig);
        }
    }
}
