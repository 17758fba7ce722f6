using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VideoCapture;

namespace VisualPresenter
{
    /// <summary>
    /// The live view: the camera output turned and mirrored, fitted to the view at ZoomScale 1 and
    /// zoomed and panned from there.
    /// </summary>
    public partial class VideoViewer : UserControl
    {
        private double _zoomScale = 1;
        // Top-left corner of the picture in this view.
        private Point _origin;

        public VideoViewer()
        {
            InitializeComponent();
            SizeChanged += (s, e) => TranslateFeedback();
            frame.SizeChanged += (s, e) => TranslateFeedback();
        }

        /// <summary>
        /// 1 fits the whole picture in the view; larger values zoom about the view's centre.
        /// </summary>
        public double ZoomScale
        {
            get { return _zoomScale; }
            set
            {
                var center = new Point(ActualWidth / 2, ActualHeight / 2);
                var scale = Scale;
                var centerInFrame = scale > 0 ? (center - _origin) / scale : new Vector();
                _zoomScale = Math.Max(1, value);
                _origin = center - centerInFrame * Scale;
                TranslateFeedback();
            }
        }

        /// <summary>
        /// The element whose coordinates are the pixels of the shown (turned, mirrored) frame.
        /// </summary>
        public FrameworkElement Frame
        {
            get { return frame; }
        }

        private double Scale
        {
            get
            {
                if (frame.ActualWidth == 0 || frame.ActualHeight == 0)
                    return 0;
                return Math.Min(ActualWidth / frame.ActualWidth, ActualHeight / frame.ActualHeight) * _zoomScale;
            }
        }

        public void AttachCamera(VideoCamera camera)
        {
            videoImage.Source = camera.VideoOutput;
        }

        public void DetachCamera()
        {
            videoImage.Source = null;
        }

        public void SetOrientation(int angle, bool flipped)
        {
            rotate.Angle = angle;
            flip.ScaleX = flipped ? -1 : 1;
        }

        /// <summary>
        /// The transform from the camera output to the shown frame, for TransformedBitmap.
        /// </summary>
        public Transform FrameTransform()
        {
            var transform = new TransformGroup();
            transform.Children.Add(new ScaleTransform(flip.ScaleX, 1));
            transform.Children.Add(new RotateTransform(rotate.Angle));
            transform.Freeze();
            return transform;
        }

        /// <summary>
        /// Moves the view by a navigator step (old minus new pointer position), so the picture
        /// follows the pointer.
        /// </summary>
        public void NavigatorPanning(Vector step)
        {
            _origin -= step;
            ApplyTransform();
        }

        /// <summary>
        /// Ends a drag: the picture is moved back so it covers the view wherever it is larger than
        /// the view, and is centred wherever it is smaller.
        /// </summary>
        public void TranslateFeedback()
        {
            var scale = Scale;
            var width = frame.ActualWidth * scale;
            var height = frame.ActualHeight * scale;
            _origin.X = width > ActualWidth ? Math.Min(0, Math.Max(ActualWidth - width, _origin.X)) : (ActualWidth - width) / 2;
            _origin.Y = height > ActualHeight ? Math.Min(0, Math.Max(ActualHeight - height, _origin.Y)) : (ActualHeight - height) / 2;
            ApplyTransform();
        }

        private void ApplyTransform()
        {
            var scale = Scale;
            viewTransform.Matrix = new Matrix(scale, 0, 0, scale, _origin.X, _origin.Y);
        }
    }
}
