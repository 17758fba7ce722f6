/*
 * Shows live camera video in a small window and lets the user copy or drag captured frames out of
 * it, and drag stored archive items. AttachCamera keeps the MainWindow that owns the camera and
 * the capture method. The capture, clipboard and drag handlers all go through it, so it must be
 * called before they run. A drag builds a DataObject holding either an enhanced metafile stream
 * (Ctrl held) or a file path. It shows a DragDropWindow thumbnail that OnQueryContinueDrag moves
 * with the cursor, and it cleans up after the blocking DoDragDrop returns. The archive panel
 * slides in from above by animating its top margin.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Common;
using System;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;

namespace VisualPresenter
{
	/// <summary>
	/// Interaction logic for SlingshotWindow.xaml
	/// </summary>
	public partial class SlingshotWindow : Window
	{
		/// <summary>
		/// Returns the same collection for the window's whole life, so bindings never need to
		/// re-read the property.
		/// </summary>
		public ObservableCollection<ArchiveItem> ArchiveList
		{
			get { return this._archiveList; }
		}
		ObservableCollection<ArchiveItem> _archiveList = new ObservableCollection<ArchiveItem>();

		MainWindow _controller;
		/// <summary>
		/// Set only while a drag is running, so OnQueryContinueDrag knows whether there is a
		/// thumbnail window to move.
		/// </summary>
		DragDropWindow _dragWindow;

		public SlingshotWindow()
		{
			this.InitializeComponent();

			Loaded += (s, e) =>
			{
				// RenderSize is known only after layout, so this waits for Loaded. It then pushes
				// the archive panel up by its own height so it starts out hidden.
				archiveLayout.Margin = new Thickness(0,-archiveLayout.RenderSize.Height,0,0);
			};
		}

		public void AttachCamera(MainWindow controller)
		{
			_controller = controller;

			// Stretch.None, together with sizing the surface to the video's pixel size, shows
			// frames unscaled. Mirroring and rotation copy the controller's settings only once, at
			// attach time.
			videoSurface.Fill = new ImageBrush
			{
				ImageSource = _controller.Camera.VideoOutput,
				Stretch = Stretch.None,
			};

			videoSurface.Width = _controller.Camera.VideoOutput.Width;
			videoSurface.Height = _controller.Camera.VideoOutput.Height;
			videoSurfaceFlip.ScaleX = _controller.Flipped ? -1 : 1;
			videoSurfaceRotate.Angle = _controller.RotateAngle;
		}

		void BackButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		void ClipboardButton_Click(object sender, RoutedEventArgs e)
		{
			// フラッシュ＆シャッターオン
			(FindResource("FlashAction") as Storyboard).Begin();
			MainWindow.SoundsEffect("Shutter");

			// キャプチャ画像をクリップボードに保存する
			Clipboard.SetImage(_controller.CaptureVideo());
		}

		void Panel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void ShowArchiveButton_Click(object sender, RoutedEventArgs e)
		{
			// Moving the top margin to 0 over 500 ms slides the panel into view; hiding moves it
			// back to minus its height.
			archiveLayout.BeginAnimation(Grid.MarginProperty, this.LayoutAnimator(0.0));
		}

		private void HideArchiveButton_Click(object sender, RoutedEventArgs e)
		{
			archiveLayout.BeginAnimation(Grid.MarginProperty, this.LayoutAnimator(-this.archiveLayout.RenderSize.Height));
		}

		private ThicknessAnimation LayoutAnimator(double to, Action onCompleted = null)
		{
			// Any Completed handler must be attached before Freeze, because a frozen animation can
			// no longer be modified.
			var result = new ThicknessAnimation(new Thickness(0, to, 0, 0), TimeSpan.FromMilliseconds(500));
			if (onCompleted != null) result.Completed += (s, e) => onCompleted();

			result.Freeze();
			return result;
		}

		private void RootLayout_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
		{
			// Marking the feedback as handled keeps WPF from shifting the window when a touch
			// manipulation hits its boundary.
			e.Handled = true;
		}

		private void ViewBox_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				var image = _controller.CaptureVideo();

				var srcBmp = BitmapSourceHelper.BitmapFromSource(image, false);
				DataObject dataObject;
				MemoryStream stream = null;
				string file = null;
				// With Ctrl held, the frame goes out as an in-memory enhanced metafile. Otherwise
				// it is saved as a JPEG in the temp folder and dropped as a file path.
				if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				{
					stream = BitmapSourceHelper.MakeMetafileStream(srcBmp);
					dataObject = new DataObject(DataFormats.EnhancedMetafile, stream);
				}
				else
				{
					// The name carries the time only to the second, so two drags within one second
					// reuse the same file name.
					file = Path.Combine(Path.GetTempPath(), string.Format("Flex11_{0}.jpg", DateTime.Now.ToString("yyyyMMddHHmmss")));
					srcBmp.Save(file, ImageFormat.Jpeg);
					dataObject = new DataObject(DataFormats.FileDrop, new[] { file });
				}
				// Makes the thumbnail 120 pixels wide; a 640-pixel frame uses 120/640 = 0.1875.
				// The cursor offset inside videoSurface gets the same factor, so the grab point
				// stays under the cursor on the thumbnail.
				var thumbnail = new TransformedBitmap(image, new ScaleTransform(120 / image.Width, 120 / image.Width));
				var t = new ScaleTransform(120 / image.Width, 120 / image.Width);
				var offset = t.Transform(e.GetPosition(videoSurface));
				_dragWindow = new DragDropWindow(new WriteableBitmap(thumbnail), offset);
				// DoDragDrop blocks until the drop ends. Its exceptions are swallowed so that the
				// cleanup below always runs.
				try
				{
					DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Copy);
				}
				catch
				{
				}
				srcBmp.Dispose();
				if (stream != null) stream.Dispose();
				_dragWindow.Close();
				_dragWindow = null;
				// The file is deleted only after DoDragDrop returns, since the drop target reads
				// it during the drop.
				if (file != null) File.Delete(file);
			}
		}

		private void ArchiveList_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// Each archive entry's ContentPresenter raises this event, with its ArchiveItem as
				// the content.
				var content = (sender as ContentPresenter).Content as ArchiveItem;
				MemoryStream stream = null;
				DataObject dataObject;

				if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				{
					// The bitmap is disposed once the metafile stream is built, but the stream
					// lives until the drag ends.
					using (var bitmap = BitmapSourceHelper.BitmapFromSource(content.LoadImageFile(), false))
						stream = BitmapSourceHelper.MakeMetafileStream(bitmap);
					dataObject = new DataObject(DataFormats.EnhancedMetafile, stream);
				}
				else
				{
					// Drops the archive's own file path, which, unlike the live capture's temp
					// file, is not deleted afterwards.
					dataObject = new DataObject(DataFormats.FileDrop, new[] { content.MediaFilePath });
				}					
				// The stored thumbnail is already small, so the cursor position is used unscaled
				// as the grab offset.
				_dragWindow = new DragDropWindow(content.Thumbnail, e.GetPosition(sender as FrameworkElement));
				try
				{
					DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Copy);
				}
				catch
				{
				}
				if (stream != null) stream.Dispose();
				_dragWindow.Close();
				_dragWindow = null;
			}
		}

		protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
		{
			// Called repeatedly during a drag, so the thumbnail window tracks the cursor; outside
			// a drag _dragWindow is null and nothing happens.
			if (_dragWindow != null) _dragWindow.FollowCursor();
		}
	}
}
