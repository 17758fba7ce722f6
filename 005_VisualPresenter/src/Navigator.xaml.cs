/*
 * Turns mouse gestures on the viewport element into pan and zoom requests on the VideoViewer held
 * in the DataContext. A left-button press captures the mouse and records the start point. Each
 * move while captured sends the step since the previous point. Release ends the capture and calls
 * TranslateFeedback, while the wheel scales ZoomScale directly.
 */
namespace VisualPresenter
{
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Input;

    public partial class Navigator : UserControl
    {
        /// <summary>
        /// True only between a successful capture on press and the following release, so moves and
        /// releases outside a drag do nothing.
        /// </summary>
        private bool _mouseCaptured;
        private Point _p0;

        public Navigator()
        {
            this.InitializeComponent();
        }

        private void Viewport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.viewport.CaptureMouse())
            {
                this._mouseCaptured = true;
                this._p0 = e.GetPosition(this);
            }
        }

        private void Viewport_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this._mouseCaptured)
            {
                this._mouseCaptured = false;
                this.viewport.ReleaseMouseCapture();

                var videoViewer = (VideoViewer)this.DataContext;
                videoViewer.TranslateFeedback();
            }
        }

        private void Viewport_MouseMove(object sender, MouseEventArgs e)
        {
            if (this._mouseCaptured)
            {
                var p1 = e.GetPosition(this);

                var videoViewer = (VideoViewer)this.DataContext;
                // The delta is previous minus current, so dragging right by 10 px passes (-10, 0);
                // resetting _p0 afterwards makes each call carry only the latest step, not the
                // total drag.
                videoViewer.NavigatorPanning(this._p0 - p1);

                this._p0 = p1;
            }
        }

        /// <summary>
        /// 滚轮事件。
        /// </summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">事件参数。</param>
        private void Viewport_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var videoViewer = (VideoViewer)this.DataContext;
            // One notch up turns a ZoomScale of 1.0 into 1.07, one notch down into 0.93.
            videoViewer.ZoomScale *= e.Delta > 0 ? 1.07 : 0.93;
        }
    }
}
