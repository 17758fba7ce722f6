/*
 * Moves the cover element by its TranslateTransform as a Thumb is dragged, and Reset puts the
 * cover back at its origin.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DotCamViewer
{
    public partial class VisorView : UserControl
    {
        public VisorView()
        {
            InitializeComponent();
        }

        public void Reset()
        {
            var transform = (cover.RenderTransform as TranslateTransform);
            transform.X = 0;
            transform.Y = 0;
        }

        /// <summary>
        /// Change reported by the previous DragDelta, cleared when a drag starts.
        /// </summary>
        private Vector _lastTotal;

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            _lastTotal = default(Vector);
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var transform = (cover.RenderTransform as TranslateTransform);
            // The reported changes are treated as totals since the drag began, so subtracting the
            // last total gives the step: totals 5 then 8 move X by 5, then 3.
            transform.X += e.HorizontalChange - _lastTotal.X;
            transform.Y += e.VerticalChange - _lastTotal.Y;
            _lastTotal = new Vector(e.HorizontalChange, e.VerticalChange);
        }

        private void Cover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passes presses on the cover to the thumb so it can begin a drag.
            dragThumb.RaiseEvent(e);
        }
    }
}
