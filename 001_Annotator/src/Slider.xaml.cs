/*
 * A horizontal slider control that places its thumb by setting the thumb's left margin in
 * proportion to Value between Minimum and Maximum. A change to the Value dependency property moves
 * the thumb and raises the bubbling ValueChanged routed event, but only when the new value lies
 * inside the range. Pressing the thumb or the bar captures the mouse on the thumb, turns pixel
 * offsets into value offsets on one shared scale, and clamps the result with InRange.
 */
namespace Annotator
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Slider.xaml 的交互逻辑
    /// </summary>
    partial class Slider : UserControl
    {
        #region Dependency Properties
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(Slider), new PropertyMetadata(0.0, OnValueChanged));
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Slider)d).OnValueChanged((double)e.NewValue, (double)e.OldValue);
        }
        #endregion

        #region Events
        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged",
                RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(Slider));

        public event RoutedPropertyChangedEventHandler<double> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }
        #endregion

        double _minimum, _maximum;
        /// <summary>
        /// Each setter clamps Value into the new bound. If Minimum is set to 10 while Maximum is
        /// still 0, Value becomes 10, which OnValueChanged treats as out of range, so the thumb
        /// does not move and no event is raised.
        /// </summary>
        public double Minimum { get { return _minimum; } set { _minimum = value; if (Value < _minimum) Value = _minimum; } }
        public double Maximum { get { return _maximum; } set { _maximum = value; if (Value > _maximum) Value = _maximum; } }

        public Slider()
        {
            InitializeComponent();
            // RenderSize is only known after layout, so the thumb is placed again once the control
            // has loaded.
            this.Loaded += (s, e) => { SetThumbLocation(Value); };
        }


        void OnValueChanged(double newValue, double oldValue)
        {
            // An out-of-range value is still stored in the property; it only causes no thumb move
            // and no event.
            if(newValue >= Minimum && newValue <= Maximum)
            {
                SetThumbLocation(newValue);
                RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, ValueChangedEvent));
            }
        }

        void SetThumbLocation(double value)
        {
            // Example: Minimum 0, Maximum 100, bar 200 wide, thumb 20 wide; a value of 50 gives
            // 50/100*180 = 90 pixels of left margin.
            thumb.Margin = new Thickness((value - Minimum) / (Maximum - Minimum) * (bar.RenderSize.Width - thumb.RenderSize.Width), 0, 0, 0);
        }

        bool _dragging;
        Point _p0;
        double _initValue;
        private void Thumb_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (thumb.CaptureMouse())
            {
                _p0 = e.GetPosition(this);
                _dragging = true;
                _initValue = Value;
                e.Handled = true;
            }
        }

        private void Thumb_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(_dragging)
            {
                thumb.ReleaseMouseCapture();
                _dragging = false;
                e.Handled = true;
            }
        }

        private void Thumb_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if(_dragging)
            {
                var p = e.GetPosition(this);
                // The value moves by the horizontal mouse offset since the press, on the same
                // scale: with the numbers above, 18 pixels add 10.
                var v = _initValue + (p - _p0).X * (Maximum - Minimum) / (bar.RenderSize.Width - thumb.RenderSize.Width);
                Value =InRange(v, _minimum, _maximum);
                e.Handled = true;
            }
        }

        private void Bar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(thumb.CaptureMouse())
            {
                _p0 = e.GetPosition(this);
                // The press point is measured from this control, so the bar's left margin is
                // subtracted, and so is half the thumb width so that the thumb centers on the
                // click; dragging then continues from this value.
                var value = Minimum + (_p0.X - bar.Margin.Left - thumb.RenderSize.Width/2) * (Maximum - Minimum) / (bar.RenderSize.Width - thumb.RenderSize.Width);
                _initValue = Value = InRange(value, _minimum, _maximum);
                _dragging = true;
                e.Handled = true;
            }
        }

        double InRange(double value,double min,double max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }
    }
}
