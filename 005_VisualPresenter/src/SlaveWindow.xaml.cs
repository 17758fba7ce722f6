/*
 * Shows the controller's camera output in a movable window: AttachCamera binds videoSurface to the
 * camera image and copies its size and rotation, while mouse and thumb handlers move, widen or
 * close the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using VideoCapture;

namespace VisualPresenter
{
    /// <summary>
    /// Interaction logic for SlaveWindow.xaml
    /// </summary>

    public partial class SlaveWindow : Window
    {
        public SlaveWindow()
        {
            InitializeComponent();
        }

        public void AttachCamera(MainWindow controller)
        {
            ImageBrush camBrush = new ImageBrush();
            videoSurface.Fill = camBrush;
            camBrush.ImageSource = controller.Camera.VideoOutput;
            camBrush.Stretch = Stretch.None;

            // With Stretch.None, matching the surface to the image's own width and height shows
            // the whole frame unscaled.
            videoSurface.Width = controller.Camera.VideoOutput.Width; 
            videoSurface.Height = controller.Camera.VideoOutput.Height;

            (viewBox.LayoutTransform as RotateTransform).Angle = controller.RotateAngle;
        }

        private void VideoSurface_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double newWidth = (viewBox.Width + e.HorizontalChange);
            // Only a result above 200 is applied; an unset Width is NaN, so the sum fails this
            // test and nothing changes.
            if (newWidth > 200)
            {
                viewBox.Width = newWidth;
            }
        }
    }
}
