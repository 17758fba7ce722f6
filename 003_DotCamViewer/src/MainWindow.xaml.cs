/*
 * Hosts the document-camera viewer. Once the window is rendered it finds the first HoverCam
 * device, opens its HID buttons and starts a preview. The preview's VideoCanvas is placed on a
 * writing-pad page, so drawings overlay the video. Commands bound from XAML drive snapshots,
 * recording, screen recording, freeze, rotation, a secondary camera, settings and the archive
 * view, and their CanExecute checks keep camera recording and screen recording apart. Zoom flows
 * through ZoomScale, which a two-way binding passes through ZoomScaleConverter onto the canvas
 * scale, and the HID zoom buttons step the same property. StartCamera and StopCamera set up and
 * tear down _camera, _videoCanvas and the camera property lists, and ConfigManager.Config is saved
 * on close.
 */
namespace DotCamViewer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using ArchiveManager;
    using Common;
    using HidManager;
    using TouchFusion.WritingPad;
    using VideoCapture;

    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one player is shared by every window. Each PlaySoundEffect call reopens it,
        /// so a new effect cuts off any effect still playing.
        /// </summary>
        private static MediaPlayer _soundPlayer;

        /// <summary>
        /// Preview frame grabbed when recording starts and scaled to thumbnail size; it becomes
        /// ThumbnailImage only when StopRecording runs.
        /// </summary>
        private BitmapSource _recordingThumbnail;
        private bool _isRecording;
        private bool _isFrozon;
        /// <summary>
        /// Plain field with no change notification; the RelayCommand CanExecute predicates read it
        /// directly.
        /// </summary>
        private bool _isScreenRecording;
        private ScreenRecorder _screenRecorder;
        private VideoCamera _auxCamera;
        /// <summary>
        /// Slider-side zoom value, from 0 up to ZoomMax, not the canvas scale itself.
        /// ZoomScaleConverter turns a value z into the scale z²+1.
        /// </summary>
        private double _zoomScale;
        private bool _showProgress;
        private bool _isZoomEnabled;
        /// <summary>
        /// Cached so that TakeSnapshot can raise CanExecuteChanged on the same instance the UI is
        /// bound to; every other command getter builds a new RelayCommand on each read.
        /// </summary>
        private RelayCommand _takeSnapshotCommand;
        private VideoDevice _videoDevice;
        private HidController _hidController;
        private VideoCanvas _videoCanvas;
        private VideoCamera _camera;
        private CameraControl _focusControl;
        private CameraControl _rollControl;
        private WritingPadController _drawingController;
        private ArchiveController _archiveController;
        /// <summary>
        /// Placeholder thumbnail: a pack URI to Icons/media.png inside the assembly named after
        /// this namespace, which here gives "/DotCamViewer;component/Icons/media.png".
        /// </summary>
        private ImageSource _thumbnailImage = new BitmapImage(new Uri(string.Format("/{0};component/Icons/media.png", typeof(MainWindow).Namespace), UriKind.RelativeOrAbsolute));
        private ObservableCollection<CameraProperty> _cameraProperties = new ObservableCollection<CameraProperty>();

        public MainWindow()
        {
            InitializeComponent();

            ConfigManager.Load("DotCam Viewer");
            AppConfig config = ConfigManager.Config;

            // A config without presets gets defaults. The array must hold at least three entries
            // in pen, shape, text order, because the lines below read indexes 0, 1 and 2.
            if (config.WritingPadConfigs == null)
            {
                config.WritingPadConfigs = new DrawingConfig[]
                {
                    new PenConfig { PenThickness = 3, PenColor = Colors.Red },
                    new AutoShapeConfig { PenThickness = 3, PenColor = Colors.Orange },
                    new TextInputConfig { FontSize = 36, FontName = "Arial", PenColor = Colors.LimeGreen }
                };
            }

            WritingPadController controller = new WritingPadController();
            controller.SelectedPen = config.WritingPadConfigs[0];
            controller.SelectedShape = config.WritingPadConfigs[1];
            controller.SelectedText = config.WritingPadConfigs[2];
            controller.CurrentDrawingContext = new DrawingModeContext(DrawingMode.Pen, null);
            DrawingController = controller;

            ArchiveController = new ArchiveController(ConfigManager.ArchiveRoot);
            ZoomController.MainController = this;
            // The zoom feature's visibility follows the config here and again after each settings
            // save.
            IsZoomEnabled = ConfigManager.Config.EnableZoom;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsRecording
        {
            get { return _isRecording; }
            set { SetField(ref _isRecording, value); }
        }

        public bool IsFrozon
        {
            get { return _isFrozon; }
            set { SetField(ref _isFrozon, value); }
        }

        public double ZoomScale
        {
            get
            {
                return _zoomScale;
            }
            set
            {
                // Notifies only when VideoCanvas.ZoomScaleAreEqual reports a difference. A value
                // written back through the two-way canvas binding that compares equal therefore
                // raises no further change.
                if (!VideoCanvas.ZoomScaleAreEqual(_zoomScale, value))
                {
                    _zoomScale = value;
                    NotifyPropertyChanged("ZoomScale");
                }
            }
        }

        public double ZoomMax
        {
            get
            {
                // ConvertBack(4) gives √(4−1) ≈ 1.732, the slider value at which the canvas scale
                // reaches 4. It is recomputed on each read.
                return (double)new ZoomScaleConverter().ConvertBack(4d, typeof(double), null, null);
            }
        }

        public ImageSource ThumbnailImage
        {
            get { return _thumbnailImage; }
            set { SetField(ref _thumbnailImage, value); }
        }

        public bool ShowProgress
        {
            get { return _showProgress; }
            set { SetField(ref _showProgress, value); }
        }

        public bool IsZoomEnabled
        {
            get { return _isZoomEnabled; }
            set { SetField(ref _isZoomEnabled, value); }
        }

        public ICommand RotateCommand
        {
            get
            {
                return new RelayCommand(
                    p => _videoCanvas.Rotate = ConfigManager.Config.VideoRotateAngle = (ConfigManager.Config.VideoRotateAngle - 90) % 360,
                    p => !_isRecording && !_isScreenRecording);
            }
        }

        public ICommand RollCommand
        {
            get
            {
                return new RelayCommand(p => { }, p => _rollControl != null);
            }
        }

        public ICommand FocusCommand
        {
            get
            {
                return new RelayCommand(p => { }, p => _focusControl != null);
            }
        }

        public RelayCommand TakeSnapshotCommand
        {
            get
            {
                // Disabled while ShowProgress is true, which covers the whole span of a raw
                // full-frame capture.
                return _takeSnapshotCommand ?? (_takeSnapshotCommand = new RelayCommand(p => TakeSnapshot(), p => !_showProgress));
            }
        }

        public ICommand RecordCommand
        {
            get
            {
                // Toggles camera recording. It is disabled during screen recording, and
                // ScreenRecordCommand is disabled during camera recording, so these commands
                // cannot start the two together.
                return new RelayCommand(
                    p =>
                    {
                        if (_isRecording)
                        {
                            StopRecording();
                        }
                        else
                        {
                            StartRecording();
                        }
                    },
                    p => !_isScreenRecording);
            }
        }

        public ICommand ScreenRecordCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        if (_isScreenRecording)
                        {
                            StopScreenRecording();
                        }
                        else
                        {
                            StartScreenRecording();
                        }
                    },
                    p => !_isRecording);
            }
        }

        public ICommand AuxCameraCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    if (_auxCamera == null)
                    {
                        StartAuxCamera();
                    }
                    else
                    {
                        StopAuxCamera();
                    }
                });
            }
        }

        public ICommand ArchiveManagerCommand
        {
            get
            {
                return new RelayCommand(p => GotoArchiveManager());
            }
        }

        public ICommand FreezeCommand
        {
            get
            {
                return new RelayCommand(p => Freeze());
            }
        }

        public ICommand BlinderCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // Each invocation flips the visor between visible and collapsed, then focuses
                    // and resets it in either direction.
                    visor.Visibility = visor.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                    visor.Focus();
                    visor.Reset();
                });
            }
        }

        /// <summary>
        /// The parameter is the DrawingMode; the pad takes its selected preset for that mode.
        /// </summary>
        public ICommand DrawingModeCommand
        {
            get
            {
                return new RelayCommand(p => DrawingController.CurrentDrawingContext = new DrawingModeContext((DrawingMode)p, null));
            }
        }

        /// <summary>
        /// Shows the settings on a copy of the config. Saving publishes and writes the copy, then
        /// restarts the camera when the resolution changed; Cancel (null) only hides the view.
        /// </summary>
        public ICommand SettingsCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        settingsView.LoadConfig(ConfigManager.Config.Clone(), Camera, config =>
                        {
                            settingsView.Visibility = Visibility.Collapsed;
                            if (config != null)
                            {
                                // Captured before ReConfig publishes the new config, because after
                                // that ConfigManager.Config would no longer hold the old
                                // resolution.
                                bool resolutionChanged = config.Resolution != ConfigManager.Config.Resolution;
                                ConfigManager.ReConfig(config);
                                config.Save();
                                IsZoomEnabled = config.EnableZoom;
                                // Rebuilt so the archive view uses ConfigManager.ArchiveRoot as it
                                // stands after ReConfig.
                                ArchiveController = new ArchiveController(ConfigManager.ArchiveRoot);
                                if (resolutionChanged)
                                    RestartCamera(config.Resolution);
                            }
                        });
                        settingsView.Visibility = Visibility.Visible;
                    },
                    p => _camera != null && !_isRecording && !_isScreenRecording);
            }
        }

        public VideoCamera Camera
        {
            get { return _camera; }
        }

        public ObservableCollection<CameraProperty> CameraProperties
        {
            get { return _cameraProperties; }
        }

        public CameraControl FocusControl
        {
            get { return _focusControl; }
            set { SetField(ref _focusControl, value); }
        }

        public CameraControl RollControl
        {
            get { return _rollControl; }
            set { SetField(ref _rollControl, value); }
        }

        public WritingPadController DrawingController
        {
            get { return _drawingController; }
            set { SetField(ref _drawingController, value); }
        }

        public ArchiveController ArchiveController
        {
            get { return _archiveController; }
            set { SetField(ref _archiveController, value); }
        }

        public ZoomAppController ZoomController { get; } = new ZoomAppController();

        public void RestartCamera(int resolution)
        {
            // Stops a running camera first; the restart takes its rotation from the config.
            if (_camera != null)
            {
                StopCamera();
            }

            StartCamera(resolution, ConfigManager.Config.VideoRotateAngle);
        }

        public void StopAuxCamera()
        {
            // The surface and view are reset even when no secondary camera runs, so OnClosing can
            // call this unconditionally.
            videoSurface.Fill = Brushes.Green;
            cameraView.Visibility = Visibility.Collapsed;

            if (_auxCamera != null)
            {
                _auxCamera.Stop();
                _auxCamera = null;
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // Picks the first HoverCam device. Without one the window stays with no HID
            // controller, no camera and no switch to the archive view.
            _videoDevice = VideoDevice.FindAllDevices(x => x.IsHoverCam).FirstOrDefault();
            if (_videoDevice == null)
            {
                MessageBox.Show("Cannot find document camera.");
                return;
            }

            _hidController = new HidController();
            // Wait blocks until the HID device is open, before the preview starts. Button reports
            // then arrive in OnDeviceButtonChanged.
            _hidController.OpenAsync(_videoDevice.Vid, _videoDevice.Pid, OnDeviceButtonChanged).Wait();

            StartCamera(ConfigManager.Config.Resolution, ConfigManager.Config.VideoRotateAngle);

            // StartCamera is async void and returns at its first await that does not finish at
            // once. _camera is null here when no preferred format was found, or when Play failed
            // without yielding. A Play failure after yielding leaves _camera set until StartCamera
            // resumes.
            if (_camera == null)
            {
                GotoArchiveManager();
            }
        }

        /// <summary>
        /// Stops the cameras, any screen recording and the HID device, then saves the writing pad
        /// presets in the pen, shape, text order the constructor reads them back in.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (_camera != null)
            {
                StopCamera();
            }

            StopAuxCamera();
            if (_isScreenRecording)
            {
                StopScreenRecording();
            }

            if (_hidController != null)
            {
                _hidController.Close();
                _hidController = null;
            }

            ConfigManager.Config.WritingPadConfigs = new DrawingConfig[]
            {
                _drawingController.SelectedPen,
                _drawingController.SelectedShape,
                _drawingController.SelectedText
            };
            ConfigManager.Config.Save();
            ZoomController.Cleanup();

            base.OnClosing(e);
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when EqualityComparer&lt;T&gt;.Default finds the values
        /// equal. CallerMemberName fills in the calling property's name, for example "IsRecording".
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        private static void PlaySoundEffect(string name)
        {
            if (_soundPlayer == null)
            {
                _soundPlayer = new MediaPlayer();
            }

            // Loads Sounds/<name>.mp3, for example Sounds/Shutter.mp3, and rewinds to the start so
            // a reused file plays from the beginning.
            _soundPlayer.Open(new Uri("Sounds/" + name + ".mp3", UriKind.Relative));
            _soundPlayer.Position = TimeSpan.Zero;
            _soundPlayer.Play();
        }

        private async void TakeSnapshot(int delay = 0)
        {
            PlaySoundEffect("Shutter");

            // With RawImageScan the camera captures a full frame asynchronously. Otherwise the
            // current canvas snapshot is saved at once, and delay has no effect.
            if (ConfigManager.Config.RawImageScan)
            {
                // Setting ShowProgress blocks TakeSnapshotCommand and the HID snapshot button
                // until this capture finishes.
                ShowProgress = true;

                if (delay > 0)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(delay));
                }

                BitmapSource image = await _camera.CaptureFullFrame();
                if (image != null)
                {
                    // The full frame comes from the camera without the preview rotation, so the
                    // same angle is applied to it. A canvas rotated −90 saves an image rotated
                    // −90.
                    if (_videoCanvas.Rotate != 0)
                    {
                        image = new TransformedBitmap(image, new RotateTransform(_videoCanvas.Rotate));
                    }

                    SaveImage(image);
                    image = null;
                    GC.Collect();
                }
                else
                {
                    MessageBox.Show("Failed to take snapshot image.", "DotCam Viewer", MessageBoxButton.OK);
                }

                ShowProgress = false;
                // The cached command is told explicitly to re-run CanExecute now that ShowProgress
                // is false again.
                TakeSnapshotCommand.RaiseCanExecuteChanged();
            }
            else
            {
                SaveImage(_videoCanvas.Snapshot());
            }
        }

        private void StartRecording()
        {
            AppConfig config = ConfigManager.Config;
            // Config VideoFormat 0 selects the "wmv" extension and any other value selects "mp4".
            // The same number is cast to VideoFileFormat below.
            string fileName = ConfigManager.GetNextFileName(FileCategory.Video, config.VideoFormat == 0 ? "wmv" : "mp4");

            AudioDevice[] audioDevices = AudioDevice.FindAllDevices();
            // Uses the audio device whose name matches the config, otherwise the first device
            // found; with no devices at all this is null.
            AudioDevice audioDevice = audioDevices.FirstOrDefault(x => x.Name == ConfigManager.Config.AudioDeviceName) ?? audioDevices.FirstOrDefault();

            // 1000 / FPS is integer division, so 30 FPS passes 33 and 15 FPS passes 66. The canvas
            // is passed along with the camera.
            if (_camera.StarRecording(fileName, (VideoFileFormat)config.VideoFormat, 1, config.VideoQuality, 1000 / config.FPS, config.FPS, audioDevice, _videoCanvas, null))
            {
                PlaySoundEffect("Record");
                IsRecording = true;

                BitmapSource snapshot = _videoCanvas.Snapshot();
                // Fits the snapshot into a 58×58 box, using ComputeScaleFactor with
                // Stretch.Uniform.
                Size scale = ViewportHelpers.ComputeScaleFactor(new Size(58, 58), new Size(snapshot.Width, snapshot.Height), Stretch.Uniform);
                _recordingThumbnail = new TransformedBitmap(snapshot, new ScaleTransform(scale.Width, scale.Height));
                return;
            }

            MessageBox.Show("Failed to start video recording.");
        }

        private void StopRecording()
        {
            PlaySoundEffect("Record");
            _camera.StopRecording(null);
            IsRecording = false;
            // Only now does the thumbnail grabbed at start replace the previous one.
            ThumbnailImage = _recordingThumbnail;
        }

        private void StartScreenRecording()
        {
            _screenRecorder = new ScreenRecorder();
            // Screen recordings are written as wmv whatever the config's VideoFormat is. A failed
            // start disposes the recorder and leaves _isScreenRecording false.
            if (_screenRecorder.Start(ConfigManager.GetNextFileName(FileCategory.Video, "wmv"), VideoFileFormat.Wmv, 15, 3, null))
            {
                _isScreenRecording = true;
                return;
            }

            _screenRecorder.Dispose();
            _screenRecorder = null;
            MessageBox.Show("Failed to start screen recording.");
        }

        private void StopScreenRecording()
        {
            _screenRecorder.Stop();
            _screenRecorder = null;
            _isScreenRecording = false;
        }

        private async void StartAuxCamera()
        {
            cameraView.Visibility = Visibility.Visible;

            // Picks the first device whose display name differs from the document camera's. A
            // device sharing that name is never chosen; with no document camera found, any is.
            VideoDevice device = VideoDevice.FindAllDevices(null).FirstOrDefault(x => x.DisplayName != _videoDevice?.DisplayName);
            if (device != null)
            {
                VideoFormat format = device.SelectPreferredFormat(480, StreamType.Preview, 30);
                if (format != null)
                {
                    VideoCamera camera = new VideoCamera();
                    if (await camera.Play(device, format, false))
                    {
                        videoSurface.Fill = new ImageBrush { ImageSource = camera.VideoOutput, Stretch = Stretch.Uniform };
                        // Keeps the surface width and matches the video's aspect ratio. A 640×480
                        // output on a surface 200 wide gets height 150.
                        videoSurface.Height = camera.VideoOutput.Height * videoSurface.Width / camera.VideoOutput.Width;
                        _auxCamera = camera;
                    }
                    else
                    {
                        MessageBox.Show("Unable to start the secondary camera.");
                    }
                }
            }
            else
            {
                MessageBox.Show("Can't find the seconary camera device.");
            }

            // Covers every failure branch above: no device, no format, or Play returning false.
            if (_auxCamera == null)
            {
                cameraView.Visibility = Visibility.Collapsed;
            }
        }

        private void GotoArchiveManager()
        {
            if (_camera != null)
            {
                // Only with a running camera does the archive view get an ExitCommand that
                // switches back here.
                ArchiveController.ExitCommand = new RelayCommand(p => rootSwitch.SelectedIndex = 0);
            }

            ArchiveController.Refresh();
            // Index 1 of rootSwitch is the archive view and index 0 is the camera view, as
            // ExitCommand shows.
            rootSwitch.SelectedIndex = 1;
        }

        private void Freeze()
        {
            PlaySoundEffect("ButtonBeep");

            // When frozen, resumes whichever of recording or preview was paused; otherwise pauses
            // it. The flag is flipped afterwards.
            if (_isFrozon)
            {
                if (_isRecording)
                {
                    _camera.ResumeRecording();
                }
                else
                {
                    _camera.Resume();
                }
            }
            else
            {
                if (_isRecording)
                {
                    _camera.PauseRecording();
                }
                else
                {
                    _camera.Pause();
                }
            }

            IsFrozon = !IsFrozon;
        }

        private void SaveImage(BitmapSource image)
        {
            string format = ConfigManager.Config.ImageFormat;
            // The config's ImageFormat supplies both the file extension and the encoder format.
            string fileName = ConfigManager.GetNextFileName(FileCategory.Image, format);
            BitmapSourceHelper.SaveToImageFile(image, fileName, format);

            Size scale = ViewportHelpers.ComputeScaleFactor(new Size(58, 58), new Size(image.Width, image.Height), Stretch.Uniform);
            ThumbnailImage = new TransformedBitmap(image, new ScaleTransform(scale.Width, scale.Height));
        }

        private async void StartCamera(int resolution, int rotate)
        {
            // With no matching format the method returns before _camera is assigned.
            VideoFormat format = _videoDevice.SelectPreferredFormat(resolution, StreamType.Preview, 10);
            if (format == null)
            {
                MessageBox.Show("Unable to start camera.");
                return;
            }

            // _camera is assigned before Play is awaited, so it is non-null while Play runs, and
            // it is set back to null only on failure.
            _camera = new VideoCamera();
            if (await _camera.Play(_videoDevice, format, true))
            {
                _videoCanvas = new VideoCanvas(_camera);
                _videoCanvas.Rotate = ConfigManager.Config.VideoRotateAngle;
                // Two-way: ZoomScale z drives the canvas Scale z²+1, and canvas scale changes flow
                // back as √(scale−1).
                _videoCanvas.SetBinding(VideoCanvas.ScaleProperty, new Binding("ZoomScale")
                {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                    Converter = new ZoomScaleConverter()
                });

                // The video canvas becomes the content of a new writing-pad page, so annotations
                // draw over the live image.
                CreateVideoPage(_videoCanvas);

                // The properties are queried on the thread pool. The continuation then resumes on
                // the UI thread, where the bound ObservableCollection is filled. StopCamera clears
                // the collection, so a restart does not duplicate entries.
                List<CameraProperty> properties = await LoadCameraProperties(_camera);
                properties.ForEach(x => _cameraProperties.Add(x));

                // FocusControl and RollControl stay null when the camera does not report that
                // property, and this keeps FocusCommand and RollCommand disabled.
                VideoPropertyValue propertyValue = _camera.GetCameraControlProperty(CameraControlProperty.Focus);
                if (propertyValue != null)
                {
                    FocusControl = new CameraControl(_camera, CameraControlProperty.Focus, propertyValue, "Focus");
                }

                propertyValue = _camera.GetCameraControlProperty(CameraControlProperty.Roll);
                if (propertyValue != null)
                {
                    RollControl = new CameraControl(_camera, CameraControlProperty.Roll, propertyValue, "Roll");
                }

                // Commands whose CanExecute depends on _camera, such as SettingsCommand, are
                // re-queried once the camera is up.
                CommandManager.InvalidateRequerySuggested();
            }
            else
            {
                _camera = null;
                MessageBox.Show("Unable to start video camera.");
            }
        }

        private void StopCamera()
        {
            // The document pages are cleared first, which drops the page that holds the video
            // canvas. Then the property lists are cleared, and the camera is stopped last.
            _drawingController.ClearDocumentPages();
            _videoCanvas = null;
            CameraProperties.Clear();
            FocusControl = null;
            RollControl = null;
            _camera.Stop();
            _camera = null;
        }

        private void CreateVideoPage(VideoCanvas videoCanvas)
        {
            DrawingPage page = _drawingController.NewPage();
            // The page takes the canvas size, with no background and no clipping, so the video
            // shows through and rotated content is not cut off.
            page.RootCanvas.Width = videoCanvas.Width;
            page.RootCanvas.Height = videoCanvas.Height;
            page.RootCanvas.Background = null;
            page.RootCanvas.ClipToBounds = false;
            page.RootCanvas.Children.Add(videoCanvas);
        }

        private void OnDeviceButtonChanged(HidButtonBit button)
        {
            // Reports are handled only when the device works in Button interface mode; other modes
            // are ignored here.
            if (_hidController.InterfaceType == HidInterfaceType.Button)
            {
                if (button == HidButtonBit.ZoomIn)
                {
                    // Each press moves by a tenth of ZoomMax, about 0.173. Starting from 0, ten
                    // ZoomIn presses reach the cap, and ZoomOut stops at 0.
                    ZoomScale = Math.Min(ZoomMax, ZoomScale + ZoomMax / 10);
                    return;
                }

                if (button == HidButtonBit.ZoomOut)
                {
                    ZoomScale = Math.Max(0, ZoomScale - ZoomMax / 10);
                    return;
                }

                if (button == HidButtonBit.Snapshot && !_showProgress)
                {
                    // Waits 1000 ms before a raw capture. Presses that arrive while a capture is
                    // in progress are dropped.
                    TakeSnapshot(1000);
                }
            }
        }

        private Task<List<CameraProperty>> LoadCameraProperties(VideoCamera camera)
        {
            // Runs the property queries on a worker thread; only the finished list returns to the
            // caller.
            return Task.Run(() =>
            {
                Dictionary<VideoProcAmpProperty, string> qualityProperties = new Dictionary<VideoProcAmpProperty, string>
                {
                    { VideoProcAmpProperty.Brightness, "Brightness" },
                    { VideoProcAmpProperty.Contrast, "Contrast" },
                    { VideoProcAmpProperty.Saturation, "Saturation" },
                    { VideoProcAmpProperty.Sharpness, "Sharpness" },
                    { VideoProcAmpProperty.Gamma, "Gamma" },
                    { VideoProcAmpProperty.WhiteBalance, "White Balance" }
                };

                Dictionary<CameraControlProperty, string> controlProperties = new Dictionary<CameraControlProperty, string>
                {
                    { CameraControlProperty.Exposure, "Exposure" }
                };

                List<CameraProperty> properties = new List<CameraProperty>();

                foreach (KeyValuePair<VideoProcAmpProperty, string> item in qualityProperties)
                {
                    VideoPropertyValue value = camera.GetQualityProperty(item.Key);
                    // A null value means the camera does not support that property, so it gets no
                    // entry.
                    if (value != null)
                    {
                        properties.Add(new CameraQuality(camera, item.Key, value, item.Value));
                    }
                }

                foreach (KeyValuePair<CameraControlProperty, string> item in controlProperties)
                {
                    VideoPropertyValue value = camera.GetCameraControlProperty(item.Key);
                    if (value != null)
                    {
                        properties.Add(new CameraControl(camera, item.Key, value, item.Value));
                    }
                }

                return properties;
            });
        }
    }
}
