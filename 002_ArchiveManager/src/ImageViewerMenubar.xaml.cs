/*
 * Code-behind for a WPF menu bar over a writing pad, whose DataContext must be a
 * WritingPadController. The More and Less buttons slide the menu layout up or back over 500 ms,
 * and both first close any open submenu. The pen and marker selectors switch the controller's
 * drawing context. Each submenu takes its placement from two properties when it opens. The colour
 * palette popup opens only for modes that use a pen config, can be dragged by its background, and
 * snaps back to its default position when closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Win32;
using TouchFusion.WritingPad;

namespace ArchiveManager
{
    /// <summary>
    /// Interaction logic for ImageViewerMenubar.xaml
    /// </summary>
    public partial class ImageViewerMenubar : UserControl
    {
        // The marker: a broad, half-transparent pen.
        private readonly PenConfig _markerConfig = new PenConfig { PenThickness = 20, PenColor = Color.FromArgb(128, 255, 255, 0) };

        /// <summary>
        /// Copied onto each submenu in Submenu_Opened, so a change here takes effect the next time
        /// a submenu opens.
        /// </summary>
        public PlacementMode SubmenuPlacement { get; set; }
        public double SubmenuPlacementOffset { get; set; }

        public ImageViewerMenubar()
        {
            InitializeComponent();
        }

        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            Submenu.CloseAny();
            // Moves the layout up by its full rendered height, which works only if its
            // RenderTransform is a TranslateTransform.
            menuLayout.RenderTransform.BeginAnimation(TranslateTransform.YProperty, RenderAnimator(-menuLayout.ActualHeight));
        }

        private void LessButton_Click(object sender, RoutedEventArgs e)
        {
            Submenu.CloseAny();
            // Animating Y back to 0 returns the layout to its resting position.
            menuLayout.RenderTransform.BeginAnimation(TranslateTransform.YProperty, RenderAnimator(0));
        }

        private void PenSelector_Checked(object sender, RoutedEventArgs e)
        {
            // A null config takes the pad's selected pen.
            ((WritingPadController)DataContext).CurrentDrawingContext = new DrawingModeContext(DrawingMode.Pen, null);
        }

        private void MarkerSelector_Checked(object sender, RoutedEventArgs e)
        {
            ((WritingPadController)DataContext).CurrentDrawingContext = new DrawingModeContext(DrawingMode.Pen, _markerConfig);
        }

        private DoubleAnimation RenderAnimator(double to, Action onCompleted = null)
        {
            // No From value is given, so the animation starts from the current Y and a reversal
            // mid-slide continues smoothly.
            var animator = new DoubleAnimation(to, TimeSpan.FromMilliseconds(500));
            // Raise event when animation completes
            if (onCompleted != null)
                animator.Completed += (s, e) => onCompleted();
            // The Completed handler is attached before Freeze because a frozen animation can no
            // longer be changed.
            animator.Freeze();
            return animator;
        }

        private void Submenu_Opened(object sender, EventArgs e)
        {
            // Assumes the handler is attached only to Submenu instances.
            var submenu = sender as Submenu;

            submenu.Placement = SubmenuPlacement;
            submenu.HorizontalOffset = SubmenuPlacementOffset;
        }

        private void OpenPaletteButton_Click(object sender, RoutedEventArgs e)
        {
            // Only open if the shape supports the pen config
            var dc = ((WritingPadController)DataContext).CurrentDrawingConfig;
            // Any other mode leaves the palette closed.
            if (dc.DrawingMode == DrawingMode.Ellipse ||
                dc.DrawingMode == DrawingMode.Pen ||
                dc.DrawingMode == DrawingMode.Rectangle ||
                dc.DrawingMode == DrawingMode.Text)
            {
                palettePopup.IsOpen = true;

                // For rectangles, only the brush fill type must be applied
                colorPicker.SetConfig(dc, dc.DrawingMode == DrawingMode.Rectangle, false);
            }
        }

        private void PopupThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Update the deltas to move the Popup
            // Allow the user to drag the Popup anywhere around
            palettePopup.HorizontalOffset += e.HorizontalChange;
            // Offsets accumulate relative to the popup's placement until PopupCloseButton_Click
            // resets them.
            palettePopup.VerticalOffset += e.VerticalChange;
        }

        private void Popup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only start dragging when the background border of the popup itself is clicked
            if (sender == e.Source)
                draggingThumb.RaiseEvent(e);
        }

        private void PopupCloseButton_Click(object sender, RoutedEventArgs e)
        {
            palettePopup.IsOpen = false;
            // Zeroing the offsets makes the next opening appear at the default spot rather than
            // where it was dragged.
            palettePopup.HorizontalOffset = 0;
            palettePopup.VerticalOffset = 0;
        }
    }
}
