/*
 * A canvas overlay that marks a rectangular clip region over its content. ClipRegion is a two-way
 * dependency property. Any change, whether from a binding or from the drag thumbs, moves
 * maskLayer2 and clipViewport onto the region and raises the bubbling ClipRegionChanged event. One
 * thumb moves the whole region and four resize it by a corner. Each handler clamps the result to
 * the control's bounds and, when resizing, to a minimum side of 50.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VisualPresenter
{
    /// <summary>
    /// Interaction logic for ClipMask.xaml
    /// </summary>
    public partial class ClipMask : Canvas
    {
        /// <summary>
        /// Smallest width and height the corner thumbs allow.
        /// </summary>
        private const double Minimum = 50;

        public Rect ClipRegion
        {
            get
            {
                return (Rect)GetValue(ClipRegionProperty);
            }

            set
            {
                SetValue(ClipRegionProperty, value);
            }
        }

        /// <summary>
        /// BindsTwoWayByDefault lets thumb edits flow back to a bound source without writing
        /// Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty ClipRegionProperty = DependencyProperty.Register(
                "ClipRegion",
                typeof(Rect),
                typeof(ClipMask),
                new FrameworkPropertyMetadata(new Rect(), OnClipRegionChanged) { BindsTwoWayByDefault = true }
            );

        /// <summary>
        /// WPF calls this only when the new value differs from the old one, so setting an equal
        /// Rect raises no ClipRegionChanged.
        /// </summary>
        public static void OnClipRegionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ClipMask)d).InvalidateClipRegion();
        }

        public static readonly RoutedEvent ClipRegionChangedEvent = EventManager.RegisterRoutedEvent(
                name: "ClipRegionChangedEvent",
                routingStrategy: RoutingStrategy.Bubble,
                handlerType: typeof(RoutedEventHandler),
                ownerType: typeof(ClipMask)
            );

        public event RoutedEventHandler ClipRegionChanged
        {
            add { AddHandler(ClipRegionChangedEvent, value); }
            remove { RemoveHandler(ClipRegionChangedEvent, value); }
        }

        static ClipMask()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClipMask), new FrameworkPropertyMetadata(typeof(ClipMask)));
        }

        public ClipMask()
        {
            InitializeComponent();
            // Resizing the control stretches maskLayer1 to cover it and reapplies the region; the
            // region itself is not rescaled or clamped to the new size.
            SizeChanged += (s, e) =>
            {
                maskLayer1.Rect = new Rect(e.NewSize);
                InvalidateClipRegion();
            };
        }

        public void BeginFlashEffect()
        {
            ((Storyboard)FindResource("FlashAction")).Begin();
        }

        public void ShowFocusPoint(bool show)
        {
            focusPoint.Visibility = show ? Visibility.Visible : Visibility.Hidden;
        }

        public void ShowGridline(bool show)
        {
            clipViewport.Background = show ? (DrawingBrush)FindResource("TileBrush") : null;
        }

        private void InvalidateClipRegion()
        {
            maskLayer2.Rect = ClipRegion;

            Canvas.SetLeft(clipViewport, ClipRegion.Left);
            Canvas.SetTop(clipViewport, ClipRegion.Top);
            clipViewport.Width = ClipRegion.Width;
            clipViewport.Height = ClipRegion.Height;

            RaiseEvent(new RoutedEventArgs(ClipRegionChangedEvent));
        }

        private void DragThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            var region = ClipRegion;

            // Moves the region and keeps its size. With a width of 800 and a region width of 200
            // at X 550, a drag of +100 gives 650, which is clamped to 600.
            var x = Range(region.X + e.HorizontalChange, 0, ActualWidth - region.Width);
            var y = Range(region.Y + e.VerticalChange, 0, ActualHeight - region.Height);

            ClipRegion = new Rect(x, y, region.Width, region.Height);
        }

        private void LeftTopThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            var region = ClipRegion;

            // The opposite corner stays fixed, and left is capped at Right minus 50. With Right at
            // 300, a drag to 280 is held at 250, leaving a width of 50.
            var left = Range(region.Left + e.HorizontalChange, 0, region.Right - Minimum);
            var top = Range(region.Top + e.VerticalChange, 0, region.Bottom - Minimum);

            ClipRegion = new Rect(left, top, region.Right - left, region.Bottom - top);
        }

        private void LeftBottomThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            var region = ClipRegion;

            var left = Range(region.Left + e.HorizontalChange, 0, region.Right - Minimum);
            // Bottom stays between Top plus 50 and the control's height, so the height never drops
            // below the minimum.
            var bottom = Range(region.Bottom + e.VerticalChange, region.Top + Minimum, ActualHeight);

            ClipRegion = new Rect(left, region.Top, region.Right - left, bottom - region.Top);
        }

        private void RightTopThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            var region = ClipRegion;

            // Right stays between Left plus 50 and the control's width.
            var right = Range(region.Right + e.HorizontalChange, region.Left + Minimum, ActualWidth);
            var top = Range(region.Top + e.VerticalChange, 0, region.Bottom - Minimum);

            ClipRegion = new Rect(region.Left, top, right - region.Left, region.Bottom - top);
        }

        private void RightBottomThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            var region = ClipRegion;

            var right = Range(region.Right + e.HorizontalChange, region.Left + Minimum, ActualWidth);
            var bottom = Range(region.Bottom + e.VerticalChange, region.Top + Minimum, ActualHeight);

            ClipRegion = new Rect(region.Left, region.Top, right - region.Left, bottom - region.Top);
        }

        private double Range(double value, double min, double max)
        {
            // The min test comes first, so if max is below min the result is min for small values
            // and max for the rest.
            return value < min ? min : value > max ? max : value;
        }
    }
}
