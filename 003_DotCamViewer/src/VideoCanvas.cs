/*
 * Shows a camera's live video as the background of a drawing canvas that can be zoomed and panned,
 * and exposes its zoom and rotation as bindable Scale and Rotate properties. Touch manipulation
 * and the base class's zooming change the render transform, and OnRenderTransformChanged copies
 * the resulting scale back into Scale. Setting Scale or Rotate from outside goes the other way,
 * through Zoom or ResetTransform. The fields _scale and _rotate hold the last applied values, so
 * each direction can tell a real change from the echo of its own update. A Copy menu item renders
 * the canvas at the video's pixel size, rotates it like the view and puts it on the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TouchFusion.WritingPad;
using VideoCapture;

namespace DotCamViewer
{
    class VideoCanvas : DrawingCanvas, IDrawingCanvas
    {
        /// <summary>
        /// Both properties forward changes to instance handlers. Scale starts at 1 and Rotate at 0,
        /// which match the initial values of _scale and _rotate, so no work is done until a value
        /// really changes.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(VideoCanvas),
            new FrameworkPropertyMetadata((o, e) => ((VideoCanvas)o).OnScaleChanged((double)e.NewValue)) { DefaultValue = (double)1 });
        public static readonly DependencyProperty RotateProperty = DependencyProperty.Register("Rotate", typeof(double), typeof(VideoCanvas),
            new FrameworkPropertyMetadata((o, e) => ((VideoCanvas)o).OnRotateChanged((double)e.NewValue)) { DefaultValue = (double)0 });

        private ImageBrush _background;
        /// <summary>
        /// Rotation in degrees last applied by OnRotateChanged; Snapshot also uses it to rotate the
        /// copied image the same way as the view.
        /// </summary>
        private double _rotate;
        /// <summary>
        /// Scale last read from the render transform; it is compared with Scale so that updates
        /// this class makes itself are not applied a second time.
        /// </summary>
        private double _scale = 1;

        public double Scale { get { return (double)GetValue(ScaleProperty); } set { SetValue(ScaleProperty, value); } }
        public double Rotate { get { return (double)GetValue(RotateProperty); } set { SetValue(RotateProperty, value); } }

        /// <summary>
        /// The drawing area is the video's width and height at origin (0,0), so canvas coordinates
        /// and frame pixels coincide before any transform is applied.
        /// </summary>
        public VideoCanvas(VideoCamera camera)
            : base(new Point(), new Size(camera.VideoOutput.Width, camera.VideoOutput.Height))
        {
            // Stretch None draws the camera's output image at its own pixel size instead of
            // fitting it to the canvas.
            _background = new ImageBrush
            {
                ImageSource = camera.VideoOutput,
                Stretch = Stretch.None
            };
            AddContextMenu();
        }

        /// <summary>
        /// Values within 0.0001 of each other count as equal: 1.00004 and 1.0 are equal, while
        /// 1.0002 and 1.0 are not.
        /// </summary>
        public static bool ZoomScaleAreEqual(double value1, double value2)
        {
            return Math.Abs(value1 - value2) < 1.0e-4;
        }

        public override void Dispose()
        {
            _background = null;
            base.Dispose();
        }

        /// <summary>
        /// The base RenderCore is drawn into a visual and rendered at the video's pixel size and 96
        /// DPI. The bitmap is frozen and then wrapped in a rotation by _rotate about its centre, so
        /// the copy matches the rotated view.
        /// </summary>
        public BitmapSource Snapshot()
        {
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                RenderCore(dc);
            }
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)_background.ImageSource.Width, (int)_background.ImageSource.Height, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(dv);
            bmp.Freeze();

            Matrix m = new Matrix();
            m.RotateAt(_rotate, bmp.Width / 2, bmp.Height / 2);
            return new TransformedBitmap(bmp, new MatrixTransform(m));
        }

        public void Drawing(DrawingContext dc)
        {
            RenderCore(dc);
        }

        /// <summary>
        /// Reads the scale of the transform from the window to this canvas, which tells how large
        /// the window's units are relative to the canvas's own units.
        /// </summary>
        public override double RelativeScale()
        {
            Window w = Window.GetWindow(this);
            MatrixTransform mt = (MatrixTransform)w.TransformToVisual(this);
            return DrawingElement.GetTransformScale(mt.Matrix);
        }

        /// <summary>
        /// Limits the combined zoom to the range 1 to 4. If the request would leave that range, the
        /// factor returned lands exactly on the limit. For example, a current scale of 3 and a
        /// request of 2 gives 6, so 4/3 is returned and 3 × 4/3 = 4.
        /// </summary>
        protected override double CoerceScale(Matrix matrix, double scale)
        {
            var originalScale = DrawingElement.GetTransformScale(matrix);
            matrix.ScalePrepend(scale, scale);
            var newScale = DrawingElement.GetTransformScale(matrix);
            if (newScale < 1f) return 1f / originalScale;
            else if (newScale > 4f) return 4f / originalScale;
            return scale;
        }

        /// <summary>
        /// _scale is updated before Scale is set, so the OnScaleChanged this triggers finds the two
        /// equal and does not zoom again.
        /// </summary>
        protected override void OnRenderTransformChanged(Transform transform)
        {
            _scale = DrawingElement.GetTransformScale(((MatrixTransform)transform).Matrix);
            if (!ZoomScaleAreEqual(Scale, _scale))
                Scale = _scale;
            base.OnRenderTransformChanged(transform);
        }

        /// <summary>
        /// Deltas are measured in the parent's coordinates. Only panning and scaling are enabled,
        /// so touch cannot rotate the canvas; rotation changes only through the Rotate property.
        /// </summary>
        protected override void OnManipulationStarting(ManipulationStartingEventArgs e)
        {
            e.ManipulationContainer = Parent as UIElement;
            e.Mode = ManipulationModes.TranslateX | ManipulationModes.TranslateY | ManipulationModes.Scale;
            e.Handled = true;
        }

        /// <summary>
        /// Cancelling inertia makes the canvas stop as soon as the fingers lift, with no gliding
        /// afterwards.
        /// </summary>
        protected override void OnManipulationInertiaStarting(ManipulationInertiaStartingEventArgs e)
        {
            e.Cancel();
            e.Handled = true;
        }

        /// <summary>
        /// The video brush is drawn over the full render size, and only when this is called on the
        /// element's own dispatcher thread.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Dispatcher.CheckAccess())
                drawingContext.DrawRectangle(_background, null, new Rect(RenderSize));
        }

        /// <summary>
        /// Zooms about the canvas centre by the ratio of the new scale to the current one. From 2
        /// to 3 the factor is 1.5, and the resulting transform change then brings _scale to 3.
        /// </summary>
        private void OnScaleChanged(double value)
        {
            if (ZoomScaleAreEqual(_scale, value))
                return;
            Zoom(value / _scale, new Point(Width / 2d, Height / 2d));
        }

        /// <summary>
        /// Changes smaller than 0.01 degree are ignored. The matrix passed to ResetTransform holds
        /// only the new rotation about the canvas centre.
        /// </summary>
        private void OnRotateChanged(double value)
        {
            if (Math.Abs(_rotate - value) <= 0.01)
                return;
            Matrix m = new Matrix();
            m.RotateAt((_rotate = value), Width / 2d, Height / 2d);
            ResetTransform(new MatrixTransform(m));
        }

        /// <summary>
        /// Puts a Copy item with a 16-pixel vector icon at the top of the existing context menu;
        /// clicking it copies a snapshot to the clipboard.
        /// </summary>
        private void AddContextMenu()
        {
            MenuItem copy = new MenuItem()
            {
                Header = "Copy",
                Icon = new Image()
                {
                    Width = 16,
                    Height = 16,
                    Source = new DrawingImage()
                    {
                        Drawing = new GeometryDrawing(Brushes.Black, null, Geometry.Parse("M 583.042,0C 632.828,0 673.334,40.5149 673.33,90.312L 673.33,624.292C 673.33,674.089 632.824,714.604 583.038,714.604L 523.32,714.604L 523.32,725.688C 523.32,775.485 482.819,816 433.033,816L 90.2911,816C 40.5053,816 0,775.485 0,725.688L 0,191.708C 0,141.911 40.5053,101.396 90.2911,101.396L 150.009,101.396L 150.009,90.312C 150.009,40.5149 190.515,0 240.3,0L 583.042,0 Z M 465.082,725.688L 465.078,191.704C 465.078,174.03 450.703,159.648 433.033,159.648L 90.2911,159.648C 72.6202,159.648 58.2421,174.03 58.2421,191.704L 58.2421,725.688C 58.2421,743.363 72.6202,757.744 90.2911,757.744L 433.036,757.744C 450.703,757.744 465.082,743.363 465.082,725.688 Z M 615.091,624.292L 615.091,90.3082C 615.091,72.6334 600.713,58.252 583.042,58.252L 240.3,58.252C 222.63,58.252 208.252,72.6334 208.252,90.3082L 208.252,101.392L 433.037,101.392C 482.818,101.392 523.324,141.907 523.324,191.704L 523.324,656.348L 583.042,656.348C 600.713,656.348 615.091,641.967 615.091,624.292 Z")) { }
                    }
                }
            };
            copy.Click += (s, e) => Clipboard.SetImage(Snapshot());
            ContextMenu.Items.Insert(0, copy);
        }
    }
}
