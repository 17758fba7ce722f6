using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Linq;

using Slingshot.Properties;
using VideoCapture;
using Common;

namespace Slingshot
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		// Maps VideoFormat height to resolution string.
		Dictionary<string, int> ResolutionMapping = new Dictionary<string, int>
		{
			{ "1080P HD", 1080 }, { "720P HD", 720 },
			{ "800x600 SVGA", 600 }, { "640x480 VGA", 480 }
		};

		#region Fields
		VideoDevice _device;
		VideoCamera _camera;
		bool _inProgress;
		DispatcherTimer _recordingTimer;
		DateTime _startTime;
		string _defaultFolder;
		MediaPlayer _soundPlayer;
		DragDropWindow _dragWindow;
		#endregion

		#region Properties
		public string[] Resolutions
		{
			get { return this.ResolutionMapping.Select(x => x.Key).ToArray(); }
		}
		#endregion

		#region Ctor
		public MainWindow()
		{
			InitializeComponent();

			// Startup waits for ContentRendered so the window is already visible when any "not
			// found" message box appears.
			ContentRendered += (s, e) => Intialize();
			SizeChanged += (s, e) => AdjustClipMask(e.NewSize);
			Closing += (s, e) => 
			{
				// The camera is stopped before the settings are saved so the device is released
				// even if saving fails.
				CloseCamera();

				// Save window location and size.
				Settings.Default.StartLocation = new Point(Left, Top);
				Settings.Default.StartSize = new Size(Width, Height);
				Settings.Default.Save();
			};

			// Initialize window state.
			Left = Settings.Default.StartLocation.X;
			Top = Settings.Default.StartLocation.Y;
			Width = Settings.Default.StartSize.Width;
			Height = Settings.Default.StartSize.Height;
			var transform = videoSurface.LayoutTransform as RotateTransform;
			transform.Angle = Settings.Default.Rotate;
		}
		#endregion

		#region Commands
		public System.Windows.Input.ICommand CloseCommand
		{
			get { return new RelayCommand(p => this.Close()); }
		}

		public System.Windows.Input.ICommand RotateCommand
		{
			get { return new RelayCommand(p => this.Rotate()); }
		}

		public System.Windows.Input.ICommand CropCommand
		{
			get { return new RelayCommand<bool>(p => this.Cropping(p)); }
		}

		public System.Windows.Input.ICommand ClipboardCommand
		{
			get { return new RelayCommand(p => this.CopyToClipboard(), p => _camera != null); }
		}

		public System.Windows.Input.ICommand OpenSettingsCommand
		{
			get { return new RelayCommand(p => settingsPopup.IsOpen = true); }
		}

		public System.Windows.Input.ICommand SaveSettingsCommand
		{
			get
			{
				return new RelayCommand(p => 
				{
					settingsPopup.IsOpen = false;

					// With no selection, as when the camera never started and none was picked,
					// nothing changes.
					if (resolutionSelector.SelectedIndex < 0)
						return;
					// The selected index is taken to line up with ResolutionMapping's value order,
					// the same order the Resolutions property exposes to the list box.
					var resolution = ResolutionMapping.Select(x => x.Value).ToList()[resolutionSelector.SelectedIndex];
					// The camera is restarted only when the height actually changes, so picking
					// the current resolution leaves the stream running; with no camera it is started.
					if (_camera == null || _camera.Format.Height != resolution)
					{
						CloseCamera();
						StartCamera(resolution);
					}
				});
			}
		}

		public System.Windows.Input.ICommand RecordingCommand
		{
			get { return new RelayCommand(p => this.StartRecording(), p => _camera != null); }
		}

		public System.Windows.Input.ICommand StopCommand
		{
			get { return new RelayCommand(p => this.StopRecording()); }
		}

		public System.Windows.Input.ICommand CancelSettingsCommand
		{
			get { return new RelayCommand(p => { settingsPopup.IsOpen = false; }); }
		}
		#endregion

		#region Camera
		private void Intialize()
		{
			// Look for document camera.
			_device = VideoDevice.FindAllDevices(x => x.IsQuadeRia).FirstOrDefault();
			if (_device == null)
			{
				MessageBox.Show("Cannot find QuadeRia document camera.");
				this.Close();
				return;
			}

			StartCamera(Settings.Default.Resolution);
		}

		private void StartCamera(int resolution)
		{
			// Select a preferred video format.
			var format = _device.SelectPreferredFormat(resolution, StreamType.Preview);
			if (format == null)
			{
				MessageBox.Show("Unable to start camera.");
				return;
			}
			format.FrameRate = Settings.Default.FrameRate;

			_camera = new VideoCamera();
			_camera.Play(_device, format, false, started =>
			{
				if (started)
				{
					// Paint the video output on the surface.
					videoSurface.Fill = new ImageBrush
					{
						ImageSource = _camera.VideoOutput,
						Stretch = Stretch.None
					};
					videoSurface.Width = _camera.VideoOutput.Width;
					videoSurface.Height = _camera.VideoOutput.Height;

					// Show the surface by animating its opacity.
					var fadeIn = new DoubleAnimation(0.0, 1.0, TimeSpan.FromMilliseconds(1000))
					{
						EasingFunction = new QuarticEase  // this probably is overdoing it... just playing around.
						{
							EasingMode = EasingMode.EaseIn
						}
					};
					videoSurface.BeginAnimation(UIElement.OpacityProperty, fadeIn);

					// Synchronize the video format used with the UI.
					resolutionSelector.SelectedIndex = ResolutionMapping.Select(x => x.Value).ToList().IndexOf(resolution);						
					// The resolution is stored only after a successful start, so a failed one is
					// never saved as the startup value.
					Settings.Default.Resolution = resolution;
				}
				else
					MessageBox.Show("Failed to start video camera.");
			});
		}

		private void CloseCamera()
		{
			if (_camera != null)
			{
				_camera.Stop();
				_camera = null;
			}
		}
		#endregion

		#region Rotating
		private void Rotate()
		{
			// Prevent rotating again until we are done.
			if (_inProgress)
				return;

			// Try rotating in 90 degree increments.
			var rotate = videoSurface.LayoutTransform as RotateTransform;
			var animation = new DoubleAnimation(rotate.Angle + 90, TimeSpan.FromMilliseconds(500));
			animation.Completed += (s,e) => 
			{
				// Only the stored angle is reduced modulo 360; the live transform keeps growing by
				// 90 each turn, so every reader of Angle applies its own % 360.
				Settings.Default.Rotate = rotate.Angle % 360;
				_inProgress = false;
			};
			animation.Freeze();

			_inProgress = true;
			rotate.BeginAnimation(RotateTransform.AngleProperty, animation);
		}
		#endregion

		#region Cropping
		private void Cropping(bool on)
		{
			if (on)
			{
				// An empty region marks the first use; any later region, including one moved by
				// the user, is kept across toggles.
				if (clipMask.ClipRegion == new Rect(0, 0, 0, 0))
				{
					// Initialize default region.
					var size = this.RenderSize;
					// The default crop is the middle half of the window, e.g. 800x600 gives a
					// 400x300 rectangle at (200, 150).
					clipMask.ClipRegion = new Rect(size.Width / 4, size.Height / 4, size.Width / 2, size.Height / 2);
				}
				clipMask.Visibility = Visibility.Visible;
			}
			else
				clipMask.Visibility = Visibility.Hidden;
		}
		#endregion

		#region Clipboard
		/// <summary>
		/// Copies current content of the video output surface to clipboard.
		/// </summary>
		private void CopyToClipboard()
		{
			// Play shutter sound.
			SoundsEffect("Sounds/Shutter.mp3");

			// Capture image from the video surface.
			Clipboard.SetImage(CaptureVideoFrame());
		}
		#endregion

		#region Capture
		/// <summary>
		/// Adjust the clip mask, so that it fits inside the surface given by the size.
		/// </summary>
		/// <param name="size"></param>
		private void AdjustClipMask(Size size)
		{
			var rect = clipMask.ClipRegion;
			if (rect.Right > size.Width)
			{
				// The rectangle is first moved back inside; only if it is wider than the window is
				// it pinned to the left edge and shrunk to fit.
				rect.X -= rect.Right - size.Width;
				if (rect.X < 0)
				{
					rect.X = 0;
					rect.Width = size.Width;
				}
			}
			if (rect.Bottom > size.Height)
			{
				rect.Y -= rect.Bottom - size.Height;
				if (rect.Y < 0)
				{
					rect.Y = 0;
					rect.Height = size.Height;
				}
			}
			clipMask.ClipRegion = rect;
		}

		/// <summary>
		/// Captures current frame of the video output, rotating and cropping as necessary.
		/// </summary>
		/// <returns></returns>
		private BitmapSource CaptureVideoFrame()
		{
			// Rotate the video output.
			BitmapSource source = new TransformedBitmap(_camera.VideoOutput, videoSurface.LayoutTransform);

			// Apply cropping, if desired.
			if (clipMask.Visibility == Visibility.Visible)
			{
				// The ClipRegion is in surface coordinates, which are different when video surface is rotated.
				// Map the corner points from surface to the bitmap.
				// We grabbed rotated output so there is no need to reverse mapping.
				var topLeft = clipMask.TranslatePoint(clipMask.ClipRegion.Location, videoSurface);
				// After rotation the bitmap is laid out in rotated space, so each corner must be
				// moved into it before clamping to the source bounds.
				topLeft = RotatePoint(new Size(videoSurface.Width, videoSurface.Height),
					topLeft, (videoSurface.LayoutTransform as RotateTransform).Angle);

				var bottomRight = clipMask.TranslatePoint(
					clipMask.ClipRegion.Location + new Vector(clipMask.ClipRegion.Width, clipMask.ClipRegion.Height), videoSurface);
				bottomRight = RotatePoint(new Size(videoSurface.Width, videoSurface.Height),
					bottomRight, (videoSurface.LayoutTransform as RotateTransform).Angle);

				// The Rect constructor from two points normalizes order, so corners swapped by
				// rotation still give a positive width and height.
				var rect = new Rect(topLeft, bottomRight);
				// Clamped to the bitmap once the corners are in order, because the mask may reach
				// past the video; an out-of-range Int32Rect would make CroppedBitmap throw.
				rect.Intersect(new Rect(0, 0, source.Width, source.Height));
				// Truncating to int can drop up to one pixel on each edge; a zero-size region
				// after clamping would make CroppedBitmap fail.
				source = new CroppedBitmap(source, new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height));
			}
			return source;
		}

		/// <summary>
		/// Rotates a point about the center of the bounding box.
		/// </summary>
		/// <param name="box"></param>
		/// <param name="point"></param>
		/// <param name="angle"></param>
		/// <returns></returns>
		private Point RotatePoint(Size box, Point point, double angle)
		{
			// A non-multiple of 90 falls through unchanged, so cropping is only correct at exact
			// quarter turns. At 90 degrees on a 640x480 box, the point (10, 20) maps to (460, 10).
			angle = angle % 360;
			if (angle == 90)
				return new Point(box.Height - point.Y, point.X);
			else if (angle == 180)
				return new Point(box.Width - point.X, box.Height - point.Y);
			else if (angle == 270)
				return new Point(point.Y, box.Width - point.X);
			return point;
		}
		#endregion

		#region Recording
		private void StartRecording()
		{
			// Select the video file.
			var filename = GetRecordingFileName();
			if (filename == null)
				return;

			// Find out what audio capture device we have.
			var audioDevices = AudioDevice.FindAllDevices();

			// Determine the proper file write profile based on the file extension.
			var profile = Path.GetExtension(filename).Equals(".wmv", StringComparison.CurrentCultureIgnoreCase) ?
				VideoFileFormat.Wmv : VideoFileFormat.Mp4;

			// Configure rotation for the file if necessary.
			Transform rotate = null;
			// The modulo matters because the live angle keeps accumulating past 360 while
			// rotating.
			var angle = (videoSurface.LayoutTransform as RotateTransform).Angle % 360;
			if (angle != 0)
			{
				// Windows Media codec cannot handle swapping width and height, so we just don't.

				rotate = new RotateTransform(angle, _camera.Format.Width / 2, _camera.Format.Height / 2);
				rotate.Freeze();
			}

			// Begin recording.
			if (_camera.StarRecording(filename, profile: profile,
				audio: audioDevices.Length > 0 ? audioDevices[0] : null,
				transform: rotate))
			{
				// Update UI to reflect the state of the recorder.
				stopButton.Visibility = Visibility.Visible;
				recordingButton.Visibility = Visibility.Collapsed;
				rotateButton.IsEnabled = settingsButton.IsEnabled = false;
				settingsPopup.IsOpen = false;

				// Show elapsed time to user.
				_startTime = DateTime.Now;
				_recordingTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
				_recordingTimer.Tick += (s, e) => timerDisplay.Text = (DateTime.Now - _startTime).ToString(@"h\:mm\:ss");
				_recordingTimer.Start();
			}
		}

		private void StopRecording()
		{
			_camera.StopRecording();

			// Update UI control states to idle mode.
			stopButton.Visibility = Visibility.Collapsed;
			recordingButton.Visibility = Visibility.Visible;
			rotateButton.IsEnabled = settingsButton.IsEnabled = true;
			timerDisplay.Text = string.Empty;
			// If recording never started, _recordingTimer is null here.
			_recordingTimer.Stop();
		}

		/// <summary>
		/// Allows user to select a location for the video file while recording.
		/// </summary>
		/// <returns></returns>
		private string GetRecordingFileName()
		{
			var dlg = new Microsoft.WindowsAPICodePack.Dialogs.CommonSaveFileDialog();
			dlg.InitialDirectory = _defaultFolder == null ?
				Environment.GetFolderPath(Environment.SpecialFolder.Personal) : _defaultFolder;
			dlg.Filters.Add(new Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogFilter("Windows Media Format", "wmv"));
			dlg.Filters.Add(new Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogFilter("H.264", "mp4"));
			if (dlg.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
			{
				// Make sure the selected file name has the expected extension.
				var extension = dlg.Filters[dlg.SelectedFileTypeIndex - 1].Extensions[0];
				var filename = dlg.FileName;
				var ext = Path.GetExtension(filename);
				// When the typed extension does not end in the chosen filter's extension, the
				// filter's one is appended, e.g. "clip.avi" with the mp4 filter becomes
				// "clip.avi.mp4".
				if (ext == string.Empty || !ext.ToLower().EndsWith(extension))
				{
					filename = filename + "." + extension;
				}

				// Remember the location for next time.
				_defaultFolder = Path.GetDirectoryName(dlg.FileName);
				return filename;
			}
			return null;
		}
		#endregion

		#region UI Handlers
		private void RootLayout_MouseLeftButtonDown(object sender, MouseEventArgs e)
		{
			// Allow user to drag the main window by clicking on content area.
			this.DragMove();
		}

		private void ClipMask_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Make sure mouse messages for the cropping routine are passed to the video surface for hit testing.
			if (e.Source is System.Windows.Shapes.Path)
			{
				// The event is raised again on the video surface so a press on the mask's shaded
				// area still reaches the drag-and-drop handlers.
				videoSurface.RaiseEvent(e);
				e.Handled = true;
			}
		}

		private void ClipMask_MouseMove(object sender, MouseEventArgs e)
		{
			// Make sure mouse messages for the cropping routine are passed to the video surface for hit testing.
			if (e.Source is System.Windows.Shapes.Path)
			{
				videoSurface.RaiseEvent(e);
				e.Handled = true;
			}
		}
		#endregion

		#region Audio
		/// <summary>
		/// Plays an embedded media file to provide audio feedback of various actions.
		/// </summary>
		/// <param name="name"></param>
		private void SoundsEffect(string name)
		{
			if (_soundPlayer == null)
				_soundPlayer = new MediaPlayer();

			// Reopening the source on every call means each play starts the sound over from the
			// beginning.
			_soundPlayer.Open(new Uri(name, UriKind.Relative));
			_soundPlayer.Position = TimeSpan.Zero;
			_soundPlayer.Play();
		}
		#endregion

		#region Drag and Drop
		private void VideoSurface_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Marking the press handled keeps it from reaching the border's window drag, so
			// pressing on the video starts an image drag rather than moving the window.
			e.Handled = true;
		}

		private void VideoSurface_MouseMove(object sender, MouseEventArgs e)
		{
			// The null check stops a nested drag from starting while one is already running, since
			// MouseMove can fire again during the drag.
			if (e.LeftButton == MouseButtonState.Pressed && _dragWindow == null)
			{
				// Capture the current video output.
				var bitmap = CaptureVideoFrame();
				var drawingBitmap = BitmapSourceHelper.BitmapFromSource(bitmap, false);

				DataObject data;
				string filename = null;
				if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				{
					// LibreOffice Writer and Impress handle metafiles... pasting Jpeg file returns degraded image.
					data = new DataObject(DataFormats.EnhancedMetafile, 
						BitmapSourceHelper.MakeMetafileStream(drawingBitmap));
				}
				else
				{
					// We cannot simply pass along memory objects, because receiving application gets confused.
					// Write captured content to a file and pass the file to destination.
					filename = Path.Combine(Path.GetTempPath(), 
						string.Format("Flex11_{0}.jpg", DateTime.Now.ToString("yyyyMMddHHmmss")));
					drawingBitmap.Save(filename, System.Drawing.Imaging.ImageFormat.Jpeg);
					data = new DataObject(DataFormats.FileDrop, new string[] { filename });
				}

				// Create the adorner for drap-n-drop window.  I should have subclassed DragAdorner, but plug and play must suffice.
				var scale = 120 / bitmap.Width;
				_dragWindow = new DragDropWindow(new WriteableBitmap(
					new TransformedBitmap(bitmap, new ScaleTransform(scale, scale))));

				try
				{
					// Perform drag-n-drop and start tracking the mouse.
					DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
				}
				catch { }

				drawingBitmap.Dispose();

				// Remove the adorner.
				_dragWindow.Close();
				_dragWindow = null;

				// Remove the temporary file.
				if (filename != null)
					File.Delete(filename);
			}
		}

		/// <summary>
		/// Gets called when mouse moves while drag-n-drop is in progress.  We take this opportunity to move the helper window that
		/// replace system supplied cursor.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
		{
			if (_dragWindow != null)
				_dragWindow.FollowCursor();
		}
		#endregion
	}
}
