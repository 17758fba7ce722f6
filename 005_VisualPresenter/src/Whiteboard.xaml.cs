/*
 * A whiteboard control with two writing pads and a live camera view, where camera frames can be
 * dragged out or snapshotted onto the pad. The constructor settles on one set of drawing configs
 * and builds a primary and a secondary controller from it. Both controllers are bound to one items
 * control, and the layout switches between one and two pads by setting its UniformGrid panel's
 * Columns. The multi-user toggle opens an option popup, and closing that popup shows the second
 * pad. Camera drag and snapshot only act after AttachCamera has stored the main window;
 * DetachCamera turns them off again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common;
using TouchFusion.WritingPad;

namespace VisualPresenter
{
    public partial class Whiteboard : System.Windows.Controls.UserControl
    {
        #region Fields

        /// <summary>
        /// Preview window that follows the cursor during a camera-frame drag; it is created in
        /// ViewBox_MouseMove and moved by OnGiveFeedback.
        /// </summary>
        private DragDropWindow _dragWindow;
        private MainWindow _mainController;
        /// <summary>
        /// Last scale applied to the camera view, either 1.0 or 0.8; ViewSizeChanged compares
        /// against it so the transform is only replaced when the threshold is crossed.
        /// </summary>
        private double _cameraViewScale = 1.0;

        private WritingPadController _primaryController;
        private WritingPadController _secondaryController;
        BrowserView _browser;

        private WritingPadView _secondWritingPadView;
        private DrawingConfig[] _drawingConfigs;

        #endregion

        #region Construction and Initialization

        public Whiteboard()
        {
            InitializeComponent();

            _drawingConfigs = DrawingConfig.DefaultConfigs;
            if (ConfigManager.Config != null)
            {
                // Stored configs are used only if present and the same count as the defaults;
                // otherwise the defaults are written back into the shared config, replacing what
                // was there.
                if (ConfigManager.Config.WritingPadConfigs == null ||
                    ConfigManager.Config.WritingPadConfigs.Length != _drawingConfigs.Length)
                {
                    // If corrupted, use default configuration.
                    ConfigManager.Config.WritingPadConfigs = _drawingConfigs;
                }
                else
                    _drawingConfigs = ConfigManager.Config.WritingPadConfigs;
            }
            _primaryController = new WritingPadController(_drawingConfigs)
            {
                ID = 0
            };
            _primaryController.NewPage();

            // The secondary pad gets a clone of each config instead of the same instances the
            // primary holds.
            _secondaryController = new WritingPadController(_drawingConfigs.Select(x => x.Clone())
                .ToArray())
            {
                ID = 1
            };
            _secondaryController.NewPage();

            // Both controllers are bound from the start, primary first; whether one or two pads
            // are laid out is decided later by the panel's Columns.
            writingPadControls.ItemsSource = new[] { _primaryController, _secondaryController };

            // Any close of the popup, not only the Continue button, switches to the two-pad
            // layout.
            optionPopup.Closed += delegate { ShowSecondaryWritingPad(); };

            SizeChanged += ViewSizeChanged;
        }

        public void AttachCamera(MainWindow controller)
        {
            // With Stretch.None and the surface sized to the video output, frames render at their
            // native pixel size; flip and rotation copy the main window's settings.
            videoSurface.Fill = new ImageBrush
            {
                ImageSource = controller.Camera.VideoOutput,
                Stretch = Stretch.None
            };
            videoSurface.Width = controller.Camera.VideoOutput.Width;
            videoSurface.Height = controller.Camera.VideoOutput.Height;
            videoSurfaceFlip.ScaleX = controller.Flipped ? -1 : 1;
            videoSurfaceRotate.Angle = controller.RotateAngle;
            // A non-null controller is what enables dragging and snapshots.
            _mainController = controller;
            cameraView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only the feed and controller reference are cleared; the camera view stays visible.
        /// </summary>
        public void DetachCamera()
        {
            videoSurface.Fill = null;
            _mainController = null;
        }

        /// <summary>
        /// Only the primary controller's Close result is returned; the secondary is not asked.
        /// </summary>
        public bool Close()
        {
            return _primaryController.Close();
        }

        #endregion

        #region Event Handlers

        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            if (_dragWindow != null)
            {
                _dragWindow.FollowCursor();
            }
        }

        private void WebButton_Click(object sender, RoutedEventArgs e)
        {
            if (_browser == null)
            {
                // The browser is created once; its closing callback removes it and clears the
                // field, so the next click builds a new one.
                _browser = new BrowserView() { Width = 1000, Margin = new Thickness(10, 60, 0, 30), HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
                _browser.OnClosing = () => { rootLayout.Children.Remove(_browser); _browser = null; };
                rootLayout.Children.Add(_browser);

                // Both pads drop to pointer mode so the browser can be used; the secondary only
                // when two columns are showing.
                _primaryController.CurrentDrawingContext = new DrawingModeContext(DrawingMode.Pointer, null);

                if (((UniformGrid)GetItemsHost(writingPadControls)).Columns == 2)
                {
                    _secondaryController.CurrentDrawingContext = new DrawingModeContext(DrawingMode.Pointer, null);
                }
            }
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            optionPopup.IsOpen = false;
        }

        private void MultiUserButton_Checked(object sender, RoutedEventArgs e)
        {
            optionPopup.IsOpen = true;
        }

        private void MultiUserButton_Unchecked(object sender, RoutedEventArgs e)
        {
            ((UniformGrid)GetItemsHost(writingPadControls)).Columns = 1;

            // Puts focus back on the second pad view inside its own focus scope, which
            // WritingPadView_Loaded set up.
            FocusManager.SetFocusedElement(_secondWritingPadView, _secondWritingPadView);
        }

        private void ViewBox_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts on any mouse move with the left button down while a camera is
            // attached; DoDragDrop blocks until the drop ends, then the streams, bitmap and
            // preview window are released.
            if (e.LeftButton == MouseButtonState.Pressed && _mainController != null)
            {
                BitmapSource cameraImage = _mainController.CaptureVideo();
                System.Drawing.Bitmap bitmap = BitmapSourceHelper.BitmapFromSource(cameraImage, false);
                MemoryStream metafile = BitmapSourceHelper.MakeMetafileStream(bitmap);

                DataObject data = new DataObject(DataFormats.EnhancedMetafile, metafile);
                // Both axes scale by 120 over the frame width, so the preview is 120 pixels wide
                // and keeps its aspect; a 640-wide frame gives 0.1875, and the cursor position is
                // scaled the same way to place it within the preview.
                ScaleTransform transform = new ScaleTransform(120 / cameraImage.Width, 120 / cameraImage.Width);

                _dragWindow = new DragDropWindow(new WriteableBitmap(new TransformedBitmap(cameraImage, transform)),
                                                                     transform.Transform(e.GetPosition(videoSurface)));
                // Drag exceptions are swallowed so the cleanup below still runs.
                try
                {
                    DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
                }
                catch
                {
                }

                metafile.Dispose();
                bitmap.Dispose();
                _dragWindow.Close();
            }
        }

        private void SnapshotButton_Click(object sender, RoutedEventArgs e)
        {
            // The snapshot goes to the primary pad only, at (300, 300) with the default image
            // size.
            BitmapSource cameraImage = _mainController != null ? _mainController.CaptureVideo() : null;
            if (cameraImage != null)
                _primaryController.AddImage(cameraImage, new Point(300, 300), ImageElement.DefaultImageSize(cameraImage));
        }

        private void WritingPadView_Loaded(object sender, RoutedEventArgs e)
        {
            var writingPadView = sender as WritingPadView;
            // Only the view bound to the secondary controller becomes a focus scope and is
            // remembered for MultiUserButton_Unchecked.
            if (writingPadView.DataContext == _secondaryController)
            {
                FocusManager.SetIsFocusScope(writingPadView, true);
                _secondWritingPadView = writingPadView;
            }
        }

        #endregion

        private void ShowSecondaryWritingPad()
        {
            // With the duplicate option checked, the secondary pad is loaded with copies of the
            // primary's pages before it appears; otherwise it keeps its own pages.
            if (duplicateOption.IsChecked.GetValueOrDefault(false))
                _secondaryController.LoadFrom(DrawingPage.CopyPages(_primaryController.DocumentPages));

            ((UniformGrid)GetItemsHost(writingPadControls)).Columns = 2;
        }

        private void ViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Heights under 900 shrink the camera view to 80 percent; for example 850 gives 0.8
            // and 1000 gives 1.
            double scale = ActualHeight < 900 ? 0.8 : 1;
            if (_cameraViewScale != scale)
            {
                cameraView.LayoutTransform = new ScaleTransform(scale, scale);
                _cameraViewScale = scale;
            }
        }

        private Panel GetItemsHost(ItemsControl itemsControl)
        {
            // ItemsHost is a non-public ItemsControl property, so reflection is used to reach the
            // panel made from ItemsPanel; callers cast it to UniformGrid.
            return (Panel)typeof(ItemsControl).InvokeMember("ItemsHost",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.GetProperty, null, itemsControl, null);
        }
    }
}
