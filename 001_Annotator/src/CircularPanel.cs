/*
 * Arranges child elements evenly around a circle and turns a left-button press on a child into one
 * of three gestures. Measure sizes the panel as the ring's diameter plus the largest child side.
 * Arrange places each child through ItemCenter and then forces a repaint, so OnRender draws the
 * selection ring around the SelectedIndex child at the same point. The mouse handlers share the
 * pressed child, the press and last positions, and the turning and held flags. A press captures
 * the mouse and starts the 500 ms timer, a move of 5 units or more turns the ring by changing
 * Degree, and a release raises Click only when neither a turn nor a hold happened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Annotator
{
    /// <summary>
    /// Lays its children on a circle of Radius around its centre, clockwise from the top, one step
    /// of 360 / max(child count, MinItemCount) apart, the first at Degree + Offset. A press on a
    /// child raises Click on release, or Hold once held for 500 ms; dragging turns the ring.
    /// </summary>
    public class CircularPanel : Panel
    {
        /// <summary>
        /// Rotation of the whole ring in degrees; because it affects arrange, every change moves
        /// all the children, which is how dragging turns them.
        /// </summary>
        public static readonly DependencyProperty DegreeProperty =
            DependencyProperty.Register("Degree", typeof(double), typeof(CircularPanel),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));
        public double Degree
        {
            get { return (double)GetValue(DegreeProperty); }
            set { SetValue(DegreeProperty, value); }
        }

        /// <summary>
        /// The default of -1 means no selection; a change repaints and raises SelectedIndexChanged
        /// from this panel with the old and new index, and an index outside the children's range
        /// draws no ring.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(CircularPanel),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsRender, (d, e) =>
                ((CircularPanel)d).RaiseEvent(new RoutedPropertyChangedEventArgs<int>((int)e.OldValue, (int)e.NewValue, SelectedIndexChangedEvent))));
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public static readonly RoutedEvent SelectedIndexChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedIndexChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(CircularPanel));
        public event RoutedPropertyChangedEventHandler<int> SelectedIndexChanged
        {
            add { AddHandler(SelectedIndexChangedEvent, value); }
            remove { RemoveHandler(SelectedIndexChangedEvent, value); }
        }

        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CircularPanel));
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public static readonly RoutedEvent HoldEvent = EventManager.RegisterRoutedEvent(
            "Hold", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CircularPanel));
        public event RoutedEventHandler Hold
        {
            add { AddHandler(HoldEvent, value); }
            remove { RemoveHandler(HoldEvent, value); }
        }

        /// <summary>
        /// Added to Degree for every child; as a plain field it does not invalidate layout on its
        /// own, so the setter asks for a new arrange.
        /// </summary>
        private double _offset;
        public double Offset
        {
            get { return _offset; }
            set { _offset = value; InvalidateArrange(); }
        }

        /// <summary>
        /// When set, the angular step is reckoned as if there were at least this many children,
        /// leaving a gap at the end of the ring; 3 children with 8 here sit 45 degrees apart
        /// instead of 120. Null counts as 1, which also keeps the step finite with no children.
        /// </summary>
        public int? MinItemCount { get; set; }

        /// <summary>
        /// A plain property, so changing it after layout does not by itself measure or arrange the
        /// panel again.
        /// </summary>
        public double Radius { get; set; }

        /// <summary>
        /// Runs only from a press until release, the start of a turn, a hold or loss of capture, so
        /// Hold fires at most once per press.
        /// </summary>
        private readonly DispatcherTimer _holdTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        private UIElement _pressed;
        /// <summary>
        /// _pressPosition anchors the 5-unit drag threshold; _lastPosition is the previous move's
        /// point, from which each turning step is measured.
        /// </summary>
        private Point _pressPosition, _lastPosition;
        /// <summary>
        /// Within one press at most one of these becomes true: a hold blocks a turn from starting,
        /// and a turn stops the timer before it can fire.
        /// </summary>
        private bool _turning, _held;

        public CircularPanel()
        {
            // The tick stops the timer so Hold is raised once, and sets _held so that later
            // movement does not turn the ring and the release raises no Click.
            _holdTimer.Tick += (s, e) =>
            {
                _holdTimer.Stop();
                _held = true;
                _pressed.RaiseEvent(new RoutedEventArgs(HoldEvent));
            };
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double itemSize = 0;
            foreach (UIElement child in InternalChildren)
            {
                // Unlimited space lets each child report its natural size, which Arrange then
                // gives it unchanged.
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // The largest width or height of any child; with Radius 100 and a largest child of
                // 40 by 30 the panel asks for 240 by 240, half a child's size of room beyond the
                // ring on each side. The available size is not consulted.
                itemSize = Math.Max(itemSize, Math.Max(child.DesiredSize.Width, child.DesiredSize.Height));
            }
            return new Size(Radius * 2 + itemSize, Radius * 2 + itemSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement child = InternalChildren[i];
                Point center = ItemCenter(i, finalSize);
                // Each child is centred on its point at its desired size, so children can overlap
                // when the radius is small for their size.
                child.Arrange(new Rect(new Point(center.X - child.DesiredSize.Width / 2, center.Y - child.DesiredSize.Height / 2), child.DesiredSize));
            }
            // Redraws the selection ring at the item's new place.
            InvalidateVisual();
            return finalSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (SelectedIndex >= 0 && SelectedIndex < InternalChildren.Count)
            {
                Size size = InternalChildren[SelectedIndex].RenderSize;
                // The ring is 2 units beyond the child's half-size on each axis, an ellipse for a
                // non-square child, drawn at the same centre Arrange used.
                dc.DrawEllipse(null, new Pen(Brushes.DeepSkyBlue, 3), ItemCenter(SelectedIndex, RenderSize), size.Width / 2 + 2, size.Height / 2 + 2);
            }
        }

        private Point ItemCenter(int index, Size size)
        {
            // The step is an integer division, as AnnotationWheel.OpenSubMenu reckons the angles.
            double angle = (Degree + Offset + 360 / Math.Max(InternalChildren.Count, MinItemCount ?? 1) * index) * Math.PI / 180;
            // Clockwise from the top: 0 degrees is top centre and 90 is right, and Y is subtracted
            // because screen Y grows downward. With Radius 100 in a 240 square, 4 children and no
            // turn, child 1 sits at 90 degrees, at (220, 120); with 7 children the step is 51, so
            // the last child is at 306.
            return new Point(size.Width / 2 + Radius * Math.Sin(angle), size.Height / 2 - Radius * Math.Cos(angle));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Climbs from the element hit to the direct child of this panel; a press on the
            // panel's own background never finds one, reaches null and is ignored.
            DependencyObject child = e.OriginalSource as DependencyObject;
            while (child != null && VisualTreeHelper.GetParent(child) != this)
                child = VisualTreeHelper.GetParent(child);

            // SubTree capture keeps the items' own enter, leave and up events going.
            if (child != null && Mouse.Capture(this, CaptureMode.SubTree))
            {
                // Handled keeps the press from going on up the tree; both positions start at the
                // press point so the first move is measured from there.
                e.Handled = true;
                _pressed = (UIElement)child;
                _pressPosition = _lastPosition = e.GetPosition(this);
                _turning = _held = false;
                _holdTimer.Start();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_pressed != null)
            {
                e.Handled = true;
                Point position = e.GetPosition(this);
                // The 5-unit threshold is measured from the press point, not the last move; once
                // Hold has fired the ring no longer turns for this press.
                if (!_turning && !_held && (position - _pressPosition).Length >= 5)
                {
                    _turning = true;
                    _holdTimer.Stop();
                }
                if (_turning)
                {
                    Point center = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
                    // AngleBetween gives the signed angle in degrees between the pointer's
                    // previous and current vectors from the centre, so the ring follows the
                    // pointer; moving from right of centre to below it adds 90, a clockwise turn
                    // on screen that matches ItemCenter's direction.
                    Degree += Vector.AngleBetween(_lastPosition - center, position - center);
                }
                _lastPosition = position;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_pressed != null)
            {
                e.Handled = true;
                // The pressed child is copied first because releasing capture runs
                // OnLostMouseCapture, which clears _pressed.
                UIElement pressed = _pressed;
                _holdTimer.Stop();
                ReleaseMouseCapture();
                // A release counts as Click wherever the pointer now is, since capture sends the
                // up event here.
                if (!_turning && !_held)
                    pressed.RaiseEvent(new RoutedEventArgs(ClickEvent));
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            // Capture can also be taken away by something else; stopping the timer and clearing
            // _pressed ends the gesture so later moves and releases are ignored.
            _holdTimer.Stop();
            _pressed = null;
        }
    }
}
