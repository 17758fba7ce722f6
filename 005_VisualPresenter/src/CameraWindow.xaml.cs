/*
 * A small secondary camera preview window. It takes its position and size from PipWindowPosition
 * in the config, starts the camera once its content has rendered, and on closing stops the camera
 * and stores its bounds back into the config. Buttons rotate the preview in 90-degree steps with a
 * half-second animation, and pressing the mouse anywhere drags the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VisualPresenter
{
    /// <summary>
    /// Interaction logic for CameraWindow.xaml
    /// </summary>
    public partial class CameraWindow : Window
    {
        public VideoCapture.VideoDevice Device
        {
            get;
            set;
        }

        private VideoCapture.VideoCamera _camera;

        public CameraWindow()
        {
            InitializeComponent();
            // Device must be assigned before the window is shown, or StartCamera throws.
            ContentRendered += (s, e) => StartCamera();

            Left = ConfigManager.Config.PipWindowPosition.X;
            Top = ConfigManager.Config.PipWindowPosition.Y;
            // A stored width or height of 0, as in a default Int32Rect, falls back to 324 by 244;
            // a stored X or Y of 0 is used as it is.
            Width = ConfigManager.Config.PipWindowPosition.Width == 0 ? 324 : ConfigManager.Config.PipWindowPosition.Width;
            Height = ConfigManager.Config.PipWindowPosition.Height == 0 ? 244 : ConfigManager.Config.PipWindowPosition.Height;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_camera != null)
                _camera.Stop();

            // Only the in-memory config is updated here; it reaches disk the next time Config.Save
            // runs.
            ConfigManager.Config.PipWindowPosition = new Int32Rect((int)Left, (int)Top, (int)Width, (int)Height);
        }

        private async void StartCamera()
        {
            if (Device == null)
                throw new InvalidOperationException();

            var format = Device.SelectPreferredFormat(480, VideoCapture.StreamType.MainStream, 30);

            // When no format is returned, the window stays open with nothing drawn.
            if (format != null)
            {
                _camera = new VideoCapture.VideoCamera();

                if (await _camera.Play(Device, format, false))
                {
                    // Stretch.None with the surface sized to the frame shows the video at its
                    // native pixel size.
                    videoSurface.Fill = new ImageBrush { ImageSource = _camera.VideoOutput, Stretch = Stretch.None };
                    videoSurface.Width = _camera.VideoOutput.Width;
                    videoSurface.Height = _camera.VideoOutput.Height;
                }
                else
                {
                    MessageBox.Show("Unable to start the secondary camera.");
                    Close();
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void AntiClockWise_Click(object sender, RoutedEventArgs e)
        {
            // The new angle is relative to the current one and is not wrapped, so repeated clicks
            // give -90, -180, -270 and so on.
            rotate.BeginAnimation(RotateTransform.AngleProperty, RotateAnimator(rotate.Angle - 90));
        }

        private void ClockWise_Click(object sender, RoutedEventArgs e)
        {
            rotate.BeginAnimation(RotateTransform.AngleProperty, RotateAnimator(rotate.Angle + 90));
        }

        private DoubleAnimation RotateAnimator(double to)
        {
            // The buttons are hidden while the animation runs and come back on Completed, so a
            // second rotation cannot start mid-way.
            controlPanel.Visibility = Visibility.Collapsed;

            var animator = new DoubleAnimation(to, TimeSpan.FromMilliseconds(500));
            animator.Completed += (s, e) => controlPanel.Visibility = Visibility.Visible;
            // Completed is attached before Freeze, because a frozen animation cannot be modified.
            animator.Freeze();

            return animator;
        }
    }
}
