/*
 * Runs the presenter's main window. On construction it loads the configuration, wires the
 * annotation wheel to the drawing canvas, fills the recording type list and the archive strip, and
 * starts the camera once the window has first rendered. The camera, its HID button controller,
 * camera and screen recording, the picture-in-picture window, the whiteboard and a multi-scan PDF
 * are held in fields; each start has a matching stop that clears its field, and the toolbar
 * handlers test those fields to decide what a button does. Captures, recordings and scans write to
 * ConfigManager's next file name and then refresh the archive. Closing stops everything and saves
 * the configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Annotator;
using Common;
using HidManager;
using PdfSharp.Pdf;
using TouchFusion.WritingPad;
using VideoCapture;
using Res = VisualPresenter.Properties.Resources;

namespace VisualPresenter
{
    /// <summary>
    /// The presenter: live view with annotation, cropping and navigation, the toolbar and its
    /// panels, the archive strip, and the windows opened from it.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created on first use and shared by every call, so a new sound replaces one still
        /// playing.
        /// </summary>
        private static MediaPlayer _soundPlayer;

        /// <summary>
        /// Null until StartCamera has played a device, and null again after StopCamera.
        /// </summary>
        private VideoCamera _camera;
        private HidController _hidController;
        /// <summary>
        /// The same array the wheel edits; it is written back into the configuration when the
        /// window closes.
        /// </summary>
        private Annotator.DrawingConfig[] _drawingConfigs;
        /// <summary>
        /// True only during a camera recording; a screen recording is marked by _screenRecorder
        /// being non-null instead.
        /// </summary>
        private bool _isRecording;
        /// <summary>
        /// Set only for a timed time-lapse or slow-motion recording.
        /// </summary>
        private DispatcherTimer _recordingTimer;
        private ScreenRecorder _screenRecorder;
        private DesktopBar _desktopBar;
        private CameraWindow _pipWindow;
        private Whiteboard _whiteboard;
        /// <summary>
        /// Non-null only during a multi-scan that saves to PDF; pages gather here until
        /// StopMultiScan.
        /// </summary>
        private PdfDocument _scanDocument;

        public MainWindow()
        {
            // The views below read the configuration, so it is loaded first.
            ConfigManager.Load(Res.ProductName);
            InitializeComponent();

            // The wheel edits the configs it is given in place; a stored set of another size is
            // replaced by the defaults, as the wheel itself would do.
            var config = ConfigManager.Config;
            _drawingConfigs = config.DrawingConfigs.Length == AnnotationWheel.DefaultDrawingConfigs.Length ? config.DrawingConfigs : AnnotationWheel.DefaultDrawingConfigs;
            annotationWheel.Initialize(_drawingConfigs);
            annotationWheel.DrawingCanvas = drawingCanvas;

            // The viewer takes the stored orientation before the camera starts; later changes go
            // through Orient.
            videoViewer.SetOrientation(RotateAngle, Flipped);
            recordingType.ItemsSource = new Dictionary<RecordingType, string>
            {
                { RecordingType.Normal, RecordingType.Normal.ToString() },
                { RecordingType.TimeLapse, Res.Toolbar_TimeLapse },
                { RecordingType.SlowMotion, Res.Toolbar_SlowMotion },
                { RecordingType.Screen, Res.Toolbar_ScreenRecord },
                { RecordingType.ScreenWithPiP, Res.Toolbar_ScreenRecordPiP },
            };
            recordingType.SelectedIndex = 0;
            ZoomController.MainController = this;
            ApplyConfig();
            RefreshArchive();

            // The camera starts only after the first render, so the window is on screen before the
            // device search and the awaited HID and stream setup.
            ContentRendered += (s, e) => StartCamera();
        }

        /// <summary>
        /// The document cameras, the only ones offered as the main camera.
        /// </summary>
        public static Func<VideoDevice, bool> DeviceFilter { get; } = x => x.IsQuadeRia;

        /// <summary>
        /// Both icons are made once per process from the application's Icons resources.
        /// </summary>
        public static ImageSource AdobeIcon { get; } = LoadIcon("AdobeIcon.png");

        public static ImageSource VideoIcon { get; } = LoadIcon("VideoIcon.png");

        public VideoCamera Camera => _camera;

        public HidController HidController => _hidController;

        /// <summary>
        /// The rotate buttons step it by 90 and wrap it below 360.
        /// </summary>
        public int RotateAngle => ConfigManager.Config.VideoRotateAngle;

        public bool Flipped => ConfigManager.Config.VideoFlipped;

        public MultScanConfig MultiScanSettings => ConfigManager.Config.MultiScanSettings;

        public ZoomAppController ZoomController { get; } = new ZoomAppController();

        /// <summary>
        /// The files of the archive, newest first.
        /// </summary>
        public ObservableCollection<ArchiveItem> Archive { get; } = new ObservableCollection<ArchiveItem>();

        /// <summary>
        /// Shows a grid of MultiScreen rows by columns: the live view first, then the latest
        /// archived images.
        /// </summary>
        public ICommand EnterMultiSplit => new RelayCommand(p =>
        {
            splitGrid.Children.Clear();
            // MultiScreen holds the rows first, then the columns; 2 by 3 gives the live view plus
            // up to five of the newest images.
            splitGrid.Rows = ConfigManager.Config.MultiScreen[0];
            splitGrid.Columns = ConfigManager.Config.MultiScreen[1];
            // A VisualBrush paints the viewer element itself, so the first cell keeps showing live
            // video.
            splitGrid.Children.Add(new Rectangle { Fill = new VisualBrush(videoViewer) { Stretch = Stretch.Uniform } });
            foreach (var item in Archive.Where(x => x.Category == FileCategory.Image).Take(splitGrid.Rows * splitGrid.Columns - 1))
                splitGrid.Children.Add(new Image { Source = item.LoadImageFile() });
            splitGrid.Visibility = Visibility.Visible;
        });

        public ICommand ExitMultiSplit => new RelayCommand(p =>
        {
            // Clearing the cells drops the brush on the live view and the loaded images.
            splitGrid.Children.Clear();
            splitGrid.Visibility = Visibility.Collapsed;
        });

        public static void SoundsEffect(string name)
        {
            if (_soundPlayer == null)
                _soundPlayer = new MediaPlayer();

            // A missing sound file plays nothing.
            _soundPlayer.Open(new Uri("Sounds/" + name + ".mp3", UriKind.Relative));
            // The position is reset before Play so each call plays from the start.
            _soundPlayer.Position = TimeSpan.Zero;
            _soundPlayer.Play();
        }

        /// <summary>
        /// The current frame as shown (turned, mirrored), cropped to the clip region while cropping
        /// is on.
        /// </summary>
        public BitmapSource CaptureVideo()
        {
            // The frame goes through the viewer's FrameTransform so the result is turned and
            // mirrored as on screen.
            BitmapSource image = new TransformedBitmap(_camera.VideoOutput.Clone(), videoViewer.FrameTransform());
            if (clipMask.Visibility == Visibility.Visible)
            {
                var region = clipMask.ClipRegion;
                // The clip region is in the mask's coordinates; its corners are mapped into the
                // frame element's coordinates, which the crop then uses as pixel positions.
                var rect = new Rect(clipMask.TranslatePoint(region.TopLeft, videoViewer.Frame), clipMask.TranslatePoint(region.BottomRight, videoViewer.Frame));
                // Limits the rectangle to the image; a region mapped to (-10, 20, 200, 100) on a
                // 1920 by 1080 image becomes (0, 20, 190, 100).
                rect.Intersect(new Rect(0, 0, image.PixelWidth, image.PixelHeight));
                // Position and size are cut down to whole pixels.
                image = new CroppedBitmap(image, new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height));
            }
            return image;
        }

        /// <summary>
        /// Each firing captures a page: into one PDF when SaveAsPDF is set, else as a snapshot.
        /// </summary>
        public void StartMultiScan(Trigger trigger)
        {
            // The choice between one PDF and separate snapshots is fixed when the scan starts.
            _scanDocument = MultiScanSettings.SaveAsPDF ? new PdfDocument() : null;
            scanStatus.DataContext = trigger;
            scanStatus.Visibility = Visibility.Visible;
            // The status panel is bound to the trigger, and the action passed here is what each
            // firing runs.
            trigger.Start(() =>
            {
                if (_scanDocument == null)
                {
                    TakeSnapshot();
                    return;
                }
                SoundsEffect("Shutter");
                clipMask.BeginFlashEffect();
                // Each firing appends one page with the current, possibly cropped frame; the page
                // orientation follows the scan setting, whereas TakeSnapshot goes by the image's
                // shape.
                DocumentHelpers.WritePdfPage(_scanDocument, CaptureVideo(), MultiScanSettings.Landscape);
            });
        }

        public void StopMultiScan()
        {
            scanStatus.Visibility = Visibility.Collapsed;
            // A document without pages cannot be saved.
            if (_scanDocument != null && _scanDocument.PageCount > 0)
                _scanDocument.Save(ConfigManager.GetNextFileName(FileCategory.Document, "pdf"));
            _scanDocument = null;
            // The configuration is saved and the archive refreshed also when the scan made
            // snapshots rather than a PDF.
            ConfigManager.Config.Save();
            RefreshArchive();
        }

        public void CloseSecondCamera()
        {
            // The window's Closed handler, set in OpenSecondCamera, puts _pipWindow back to null.
            if (_pipWindow != null)
                _pipWindow.Close();
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // Bringing the window back from minimised during a screen recording offers to stop it;
            // declining leaves the recording running.
            if (_screenRecorder != null && WindowState != WindowState.Minimized && ConfirmDialogBox.Show(Res.Message_StopRecording))
                StopScreenRecording();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The window stays open when the whiteboard's writing is not to be lost.
            if (_whiteboard != null && !_whiteboard.Close())
            {
                e.Cancel = true;
                return;
            }
            if (_screenRecorder != null)
                StopScreenRecording();
            // The PiP window stores its place as it closes, so it closes before the save.
            CloseSecondCamera();
            // StopCamera also ends a camera recording in progress and closes the HID controller.
            StopCamera();
            ZoomController.Cleanup();

            // The array the wheel edited replaces the stored one, also when defaults were used
            // because the stored set had another size.
            ConfigManager.Config.DrawingConfigs = _drawingConfigs;
            ConfigManager.Config.Save();
            base.OnClosing(e);
        }

        private static ImageSource LoadIcon(string name)
        {
            // A pack URI into the application's resources; freezing makes the shared static image
            // readable from any thread.
            var image = new BitmapImage(new Uri("pack://application:,,,/Icons/" + name));
            image.Freeze();
            return image;
        }

        /// <summary>
        /// The configured camera among the document cameras, else the first of them.
        /// </summary>
        private async void StartCamera()
        {
            var devices = VideoDevice.FindAllDevices(DeviceFilter);
            // Matched by display name; with no match the first document camera is used.
            var device = devices.FirstOrDefault(x => x.DisplayName == ConfigManager.Config.VideoDeviceName) ?? devices.FirstOrDefault();
            if (device == null)
            {
                MessageBox.Show(Res.Message_NoCamera);
                return;
            }

            // The HID controller is opened by the device's vendor and product IDs and reports
            // button changes to OnDeviceButtonChanged; the stored camera settings are sent before
            // the video stream starts.
            _hidController = new HidController();
            await _hidController.OpenAsync(device.Vid, device.Pid, OnDeviceButtonChanged);
            await _hidController.SetConfigAsync(ConfigManager.Config.CameraConfig);

            // No preferred format counts as a failure to open, the same as a failed Play.
            var format = device.SelectPreferredFormat(ConfigManager.Config.Resolution, StreamType.Preview, ConfigManager.Config.FPS);
            var camera = new VideoCamera();
            if (format == null || !await camera.Play(device, format, false))
            {
                MessageBox.Show(Res.Message_FailOpen);
                return;
            }
            // Assigned only after Play succeeds, so a failed start leaves _camera null.
            _camera = camera;
            videoViewer.AttachCamera(_camera);
        }

        private void StopCamera()
        {
            // A camera recording is stopped first, as it runs on the camera about to stop.
            if (_isRecording)
                StopRecording();
            if (_camera != null)
            {
                _camera.Stop();
                _camera = null;
            }
            // The viewer is detached even when no camera was running.
            videoViewer.DetachCamera();
            if (_hidController != null)
            {
                _hidController.Close();
                _hidController = null;
            }
        }

        private void OnDeviceButtonChanged(HidButtonBit button)
        {
            switch (button)
            {
                case HidButtonBit.ZoomIn:
                    // Each button event scales the zoom by 7 percent: 1.0 becomes 1.07, and one
                    // zoom out from there gives about 0.995, so in then out does not land exactly
                    // where it began. Other button bits are ignored.
                    videoViewer.ZoomScale *= 1.07;
                    break;
                case HidButtonBit.ZoomOut:
                    videoViewer.ZoomScale *= 0.93;
                    break;
                case HidButtonBit.Snapshot:
                    TakeSnapshot();
                    break;
            }
        }

        private void TakeSnapshot()
        {
            SoundsEffect("Shutter");
            clipMask.BeginFlashEffect();
            var image = CaptureVideo();
            var format = ConfigManager.Config.ImageFormat;
            // Saved as landscape when the captured image is wider than tall; the extension comes
            // from the configured image format.
            DocumentHelpers.SaveImage(image, ConfigManager.GetNextFileName(FileCategory.Image, format), format, image.Width > image.Height);
            RefreshArchive();
        }

        private void RefreshArchive()
        {
            var config = ConfigManager.Config;
            Archive.Clear();
            // The image and video folders come from the configuration and documents always from
            // Documents, all under ArchiveRoot; Directory.GetFiles throws when one of them does
            // not exist.
            foreach (var item in new[] { config.ImageFolder, config.VideoFolder, "Documents" }
                .SelectMany(x => Directory.GetFiles(System.IO.Path.Combine(ConfigManager.ArchiveRoot, x)))
                .Where(System.IO.Path.HasExtension)
                .OrderByDescending(File.GetLastWriteTime)
                .Select(x => new ArchiveItem(x))
                .Where(x => x.Category != FileCategory.Unknown))
            {
                // Files without an extension, or that ArchiveItem places in the Unknown category,
                // are skipped; the list is newest first by last write time.
                Archive.Add(item);
            }
        }

        private void ApplyConfig()
        {
            navigator.Visibility = ConfigManager.Config.DisableNavigator ? Visibility.Collapsed : Visibility.Visible;
            zoomButton.Visibility = ConfigManager.Config.DisableZoom ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Orient(int angle, bool flipped)
        {
            // Written into the configuration at once, so RotateAngle and Flipped read the new
            // values back; it is stored on disk at the next configuration save.
            ConfigManager.Config.VideoRotateAngle = angle;
            ConfigManager.Config.VideoFlipped = flipped;
            videoViewer.SetOrientation(angle, flipped);
        }

        private void StartRecording(RecordingType type)
        {
            var config = ConfigManager.Config;
            // A VideoFormat of 0 means wmv and any other value mp4; the same number is cast to
            // VideoFileFormat below.
            var fileName = ConfigManager.GetNextFileName(FileCategory.Video, config.VideoFormat == 0 ? "wmv" : "mp4");
            // Time lapse plays back faster than it was recorded, slow motion slower.
            var speed = type == RecordingType.TimeLapse ? 10 : type == RecordingType.SlowMotion ? 0.5 : 1;
            // Speed is 10 for time lapse, 0.5 for slow motion and 1 otherwise; the frame interval
            // is 1000 / FPS milliseconds, 40 at 25 fps. The drawing canvas is passed with a render
            // transform sized to the camera's frame.
            if (!_camera.StarRecording(fileName, (VideoFileFormat)config.VideoFormat, speed, config.VideoQuality, 1000 / config.FPS, config.FPS, FindAudioDevice(), drawingCanvas,
                drawingCanvas.GetRenderTransform(new Size(_camera.Format.Width, _camera.Format.Height))))
            {
                MessageBox.Show("Failed to start video recording.");
                return;
            }
            SoundsEffect("Record");
            _isRecording = true;
            recordButton.Content = Res.Button_Stop;

            // Time lapse and slow motion record for the total duration chosen; a duration of zero
            // records until Stop, as a normal recording does.
            if (type != RecordingType.Normal && recordingDuration.Value > TimeSpan.Zero)
            {
                // The interval is the whole chosen duration, so the first tick stops the
                // recording.
                _recordingTimer = new DispatcherTimer { Interval = recordingDuration.Value };
                _recordingTimer.Tick += (s, e) => StopRecording();
                _recordingTimer.Start();
            }
        }

        private void StopRecording()
        {
            // Stopping the timer here means a manual stop cancels a pending timed stop, and a
            // timed stop does not fire twice.
            if (_recordingTimer != null)
            {
                _recordingTimer.Stop();
                _recordingTimer = null;
            }
            _camera.StopRecording(null);
            SoundsEffect("Record");
            _isRecording = false;
            recordButton.Content = Res.Button_Start;
            RefreshArchive();
        }

        private void StartScreenRecording(bool withPiP)
        {
            // PiP needs the auxiliary camera window; one already open is used as it is.
            if (withPiP && _pipWindow == null && !OpenSecondCamera())
            {
                MessageBox.Show(Res.Message_NoSecondCamera);
                return;
            }

            // The countdown is modal, so the recorder starts only after it closes.
            new DesktopCountdown().ShowDialog();

            var config = ConfigManager.Config;
            _screenRecorder = new ScreenRecorder();
            if (!_screenRecorder.Start(ConfigManager.GetNextFileName(FileCategory.Video, config.VideoFormat == 0 ? "wmv" : "mp4"), (VideoFileFormat)config.VideoFormat, config.FPS, config.VideoQuality))
            {
                // A recorder that failed to start is disposed and the field cleared, so the record
                // button does not treat it as running.
                _screenRecorder.Dispose();
                _screenRecorder = null;
                MessageBox.Show("Failed to start screen recording.");
                return;
            }

            recordButton.Content = Res.Button_Stop;
            // The window is minimised while recording; restoring it leads to the stop prompt in
            // OnStateChanged.
            WindowState = WindowState.Minimized;
            // Not owned by this window, which would hide it while minimised.
            _desktopBar = new DesktopBar();
            _desktopBar.Show();
        }

        private void StopScreenRecording()
        {
            // Stopping also closes the desktop bar, and the refresh shows the new video in the
            // archive.
            _screenRecorder.Stop();
            _screenRecorder = null;
            _desktopBar.Close();
            _desktopBar = null;
            recordButton.Content = Res.Button_Start;
            RefreshArchive();
        }

        private AudioDevice FindAudioDevice()
        {
            var audioDevices = AudioDevice.FindAllDevices();
            // Matched by name, else the first audio device, or null when there is none.
            return audioDevices.FirstOrDefault(x => x.Name == ConfigManager.Config.AudioDeviceName) ?? audioDevices.FirstOrDefault();
        }

        /// <summary>
        /// The configured auxiliary camera, else the first camera other than the main one; false
        /// when there is none.
        /// </summary>
        private bool OpenSecondCamera()
        {
            var devices = VideoDevice.FindAllDevices(null);
            // Any camera may serve here; without a configured match the first one whose name
            // differs from the main camera's is taken, or simply the first when no main camera
            // runs.
            var device = devices.FirstOrDefault(x => x.DisplayName == ConfigManager.Config.AuxVideoDeviceName)
                ?? devices.FirstOrDefault(x => x.DisplayName != _camera?.Device.DisplayName);
            if (device == null)
                return false;

            _pipWindow = new CameraWindow { Device = device };
            // The field is cleared only if it still refers to this window, so a newer PiP window
            // opened meanwhile is kept.
            _pipWindow.Closed += (s, e) => { if (_pipWindow == s) _pipWindow = null; };
            _pipWindow.Show();
            return true;
        }

        /// <summary>
        /// Closes the settings and applies a saved configuration (null means cancel); the camera
        /// restarts when the device or resolution changed.
        /// </summary>
        private void OnSettingsClosing(AppConfig config)
        {
            // Submenus close whether the settings were saved or cancelled.
            Submenu.CloseAny();
            if (config == null)
                return;

            var cameraChanged = config.VideoDeviceName != _camera.Device.DisplayName;
            // Declining the camera change drops all the new settings, not only the device.
            if (cameraChanged && !ConfirmDialogBox.Show(Res.Message_CameraChanged))
                return;

            // Compared before ReConfig replaces the current configuration.
            var resolutionChanged = config.Resolution != ConfigManager.Config.Resolution;
            ConfigManager.ReConfig(config);
            ConfigManager.Config.Save();
            ApplyConfig();
            if (cameraChanged || resolutionChanged)
            {
                // The restart reads the new device and resolution from the configuration just
                // applied.
                StopCamera();
                StartCamera();
            }
        }

        #region Toolbar

        private void SnapshotButton_Click(object sender, RoutedEventArgs e)
        {
            TakeSnapshot();
        }

        private void RotateLeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Adding 270 turns left by 90 and stays below 360: 0 becomes 270, 90 becomes 0.
            Orient((RotateAngle + 270) % 360, Flipped);
        }

        private void RotateRightButton_Click(object sender, RoutedEventArgs e)
        {
            // 270 becomes 0.
            Orient((RotateAngle + 90) % 360, Flipped);
        }

        private void MirrorButton_Click(object sender, RoutedEventArgs e)
        {
            Orient(RotateAngle, !Flipped);
        }

        private void CropButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so only true turns cropping on.
            if (((ToggleButton)sender).IsChecked == true)
            {
                // The first crop starts from the middle half of the view.
                if (clipMask.ClipRegion == new Rect())
                    clipMask.ClipRegion = new Rect(clipMask.ActualWidth / 4, clipMask.ActualHeight / 4, clipMask.ActualWidth / 2, clipMask.ActualHeight / 2);
                // CaptureVideo crops only while the mask is Visible; turning off uses Hidden, and
                // the region is kept for the next time.
                clipMask.Visibility = Visibility.Visible;
            }
            else
            {
                clipMask.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The crop's on/off choices show "On" or "Off" in their resource text.
        /// </summary>
        private void GridlinesButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (ToggleButton)sender;
            clipMask.ShowGridline(button.IsChecked == true);
            button.Content = button.IsChecked == true ? Res.Switch_On : Res.Switch_Off;
        }

        private void FocusPointButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (ToggleButton)sender;
            clipMask.ShowFocusPoint(button.IsChecked == true);
            button.Content = button.IsChecked == true ? Res.Switch_On : Res.Switch_Off;
        }

        private void SubmenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Each submenu button carries its Submenu in Tag, and a click toggles it.
            var submenu = (Submenu)((FrameworkElement)sender).Tag;
            submenu.IsOpen = !submenu.IsOpen;
        }

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            // Any open submenu closes before the record button acts.
            Submenu.CloseAny();
            // A running recording of either kind is stopped instead of starting another; a camera
            // recording is checked first.
            if (_isRecording)
            {
                StopRecording();
                return;
            }
            if (_screenRecorder != null)
            {
                StopScreenRecording();
                return;
            }

            var type = (RecordingType)recordingType.SelectedValue;
            // Screen types go to the screen recorder, the others to the camera.
            if (type == RecordingType.Screen || type == RecordingType.ScreenWithPiP)
                StartScreenRecording(type == RecordingType.ScreenWithPiP);
            else
                StartRecording(type);
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // The settings view gets Config.Clone() and the running camera; OnSettingsClosing
            // decides whether its result replaces the configuration.
            settingsView.LoadConfig(ConfigManager.Config.Clone(), _camera, OnSettingsClosing);
            settingsMenu.IsOpen = true;
        }

        private void SlingshotButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new SlingshotWindow();
            window.AttachCamera(this);
            // The window gets its own list filled from the archive as it is now; an empty archive
            // gets a single placeholder item.
            foreach (var item in Archive)
                window.ArchiveList.Add(item);
            if (window.ArchiveList.Count == 0)
                window.ArchiveList.Add(new DummyArchiveItem());
            window.Show();
        }

        private void SlaveButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new SlaveWindow();
            window.AttachCamera(this);
            window.Show();
        }

        private void ProjectButton_Click(object sender, RoutedEventArgs e)
        {
            var view = new ProjectView();
            view.ConnectToCamera(videoViewer);
            view.Show();
        }

        private void PipButton_Click(object sender, RoutedEventArgs e)
        {
            // The PiP button toggles the auxiliary camera window.
            if (_pipWindow != null)
                CloseSecondCamera();
            else if (!OpenSecondCamera())
                MessageBox.Show(Res.Message_NoSecondCamera);
        }

        /// <summary>
        /// The whiteboard takes the place of the live view; it is left only when it agrees to
        /// close.
        /// </summary>
        private void WhiteboardButton_Click(object sender, RoutedEventArgs e)
        {
            // Opening adds the whiteboard to the view area, attaches it to this window and hides
            // the live layer; when Close() returns false nothing changes.
            if (_whiteboard == null)
            {
                _whiteboard = new Whiteboard();
                viewArea.Children.Add(_whiteboard);
                _whiteboard.AttachCamera(this);
                liveLayer.Visibility = Visibility.Collapsed;
            }
            else if (_whiteboard.Close())
            {
                _whiteboard.DetachCamera();
                viewArea.Children.Remove(_whiteboard);
                _whiteboard = null;
                liveLayer.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Each archive entry's DataContext is its ArchiveItem, which opens in the external viewer.
        /// </summary>
        private void ArchiveItem_Click(object sender, RoutedEventArgs e)
        {
            ((ArchiveItem)((FrameworkElement)sender).DataContext).OpenExternalViewer();
        }

        #endregion
    }
}
