// Stands in for the camera/HID device library (VideoCapture): two simulated video devices, one
// audio device, a camera whose output is a moving test picture, and recorders that only create
// the named file (no encoded video is kept).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace VideoCapture
{
    public enum StreamType { Preview, MainStream }

    public enum VideoFileFormat { Wmv = 0, Mp4 = 1 }

    public enum VideoProcAmpProperty { Brightness, Contrast, Saturation, Sharpness, Gamma, WhiteBalance }

    public enum CameraControlProperty { Focus, Roll, Exposure }

    /// <summary>
    /// Annotations to draw onto recorded frames.
    /// </summary>
    public interface IDrawingCanvas
    {
        void Drawing(DrawingContext dc);
    }

    public class VideoPropertyValue
    {
        // A field, so callers can pass it by ref.
        public int Current;

        public VideoPropertyValue(int minimum, int maximum, int step, int defaultValue, bool? isAuto)
        {
            Minimum = minimum;
            Maximum = maximum;
            Step = step;
            DefaultValue = defaultValue;
            Current = defaultValue;
            IsAuto = isAuto;
        }

        public int Minimum { get; }
        public int Maximum { get; }
        public int Step { get; }
        public int DefaultValue { get; }
        public bool? IsAuto { get; set; }

        internal VideoPropertyValue Copy()
        {
            return (VideoPropertyValue)MemberwiseClone();
        }
    }

    public class VideoFormat
    {
        public VideoFormat(int width, int height, int frameRate)
        {
            Width = width;
            Height = height;
            FrameRate = frameRate;
        }

        public int Width { get; }
        public int Height { get; }
        public int FrameRate { get; set; }
    }

    public class AudioDevice
    {
        private static readonly AudioDevice[] _devices = { new AudioDevice { Name = "Microphone (USB Audio)" } };

        public string Name { get; private set; }

        public static AudioDevice[] FindAllDevices()
        {
            return _devices.ToArray();
        }
    }

    public class VideoDevice
    {
        private static readonly VideoDevice[] _devices =
        {
            new VideoDevice("Document Camera", "USB Document Camera", 0x1d6b, 0x0101, true, 0x464646),
            new VideoDevice("USB Camera", "USB Video Camera", 0x1d6b, 0x0102, false, 0x14285a),
        };

        // The device's current property values, shared by every camera that opens it.
        internal readonly Dictionary<VideoProcAmpProperty, VideoPropertyValue> Quality = new Dictionary<VideoProcAmpProperty, VideoPropertyValue>
        {
            { VideoProcAmpProperty.Brightness, new VideoPropertyValue(-64, 64, 1, 0, null) },
            { VideoProcAmpProperty.Contrast, new VideoPropertyValue(0, 64, 1, 32, null) },
            { VideoProcAmpProperty.Saturation, new VideoPropertyValue(0, 128, 1, 64, null) },
            { VideoProcAmpProperty.Sharpness, new VideoPropertyValue(0, 6, 1, 3, null) },
            { VideoProcAmpProperty.Gamma, new VideoPropertyValue(72, 500, 1, 100, null) },
            { VideoProcAmpProperty.WhiteBalance, new VideoPropertyValue(2800, 6500, 10, 4600, true) },
        };
        internal readonly Dictionary<CameraControlProperty, VideoPropertyValue> Controls = new Dictionary<CameraControlProperty, VideoPropertyValue>
        {
            { CameraControlProperty.Exposure, new VideoPropertyValue(-13, -1, 1, -6, true) },
        };
        // Bgr32 pixel of the test picture's background.
        internal readonly int Background;

        private VideoDevice(string displayName, string name, int vid, int pid, bool documentCamera, int background)
        {
            DisplayName = displayName;
            Name = name;
            Vid = vid;
            Pid = pid;
            IsHoverCam = IsQuadeRia = documentCamera;
            Background = background;
            AvailableFormats = new[] { new VideoFormat(640, 480, 30), new VideoFormat(1280, 720, 30), new VideoFormat(1920, 1080, 30) };
            // Only the document camera can focus and roll; it rolls in quarter turns, in degrees.
            if (documentCamera)
            {
                Controls.Add(CameraControlProperty.Focus, new VideoPropertyValue(0, 1023, 1, 512, true));
                Controls.Add(CameraControlProperty.Roll, new VideoPropertyValue(-180, 180, 90, 0, null));
            }
        }

        public string DisplayName { get; }
        public string Name { get; }
        public int Vid { get; }
        public int Pid { get; }
        public bool IsHoverCam { get; }
        public bool IsQuadeRia { get; }
        public VideoFormat[] AvailableFormats { get; }

        public static VideoDevice[] FindAllDevices(Func<VideoDevice, bool> filter = null)
        {
            return _devices.Where(filter ?? (x => true)).ToArray();
        }

        /// <summary>
        /// The format of that height, else the one nearest to it, as a new format at the given frame
        /// rate; null when the device has none. Both stream types offer the same formats.
        /// </summary>
        public VideoFormat SelectPreferredFormat(int height, StreamType type, int frameRate = 30)
        {
            VideoFormat format = AvailableFormats.OrderBy(x => Math.Abs(x.Height - height)).FirstOrDefault();
            return format == null ? null : new VideoFormat(format.Width, format.Height, frameRate);
        }
    }

    public class VideoCamera
    {
        private WriteableBitmap _output;
        private DispatcherTimer _timer;
        private int[] _barPixels;
        private int[] _backPixels;
        private int _barX;
        private string _recordingFile;

        public VideoDevice Device { get; private set; }
        public VideoFormat Format { get; private set; }
        public BitmapSource VideoOutput { get { return _output; } }

        /// <summary>
        /// Starts the test picture on the calling thread's dispatcher. Fails for a format the device
        /// does not offer.
        /// </summary>
        public Task<bool> Play(VideoDevice device, VideoFormat format, bool stillCapture)
        {
            if (_timer != null || device == null || format == null || !device.AvailableFormats.Any(x => x.Width == format.Width && x.Height == format.Height))
                return Task.FromResult(false);

            Device = device;
            Format = format;
            int width = format.Width, height = format.Height, barWidth = width / 16;
            _output = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
            int back = device.Background, bar = 0xf5f5f5;
            _output.WritePixels(new Int32Rect(0, 0, width, height), Enumerable.Repeat(back, width * height).ToArray(), width * 4, 0);
            _backPixels = Enumerable.Repeat(back, barWidth * height).ToArray();
            _barPixels = Enumerable.Repeat(bar, barWidth * height).ToArray();
            _barX = 0;

            // The bar crosses the picture in about two seconds.
            int fps = format.FrameRate > 0 ? format.FrameRate : 30;
            int step = Math.Max(1, width / (2 * fps));
            _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(1000.0 / fps), DispatcherPriority.Background, (s, e) =>
            {
                _output.WritePixels(new Int32Rect(_barX, 0, barWidth, height), _backPixels, barWidth * 4, 0);
                _barX = (_barX + step) % (width - barWidth);
                _output.WritePixels(new Int32Rect(_barX, 0, barWidth, height), _barPixels, barWidth * 4, 0);
            }, Dispatcher.CurrentDispatcher);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Reports the outcome to started on the calling thread's dispatcher.
        /// </summary>
        public void Play(VideoDevice device, VideoFormat format, bool stillCapture, Action<bool> started)
        {
            bool result = Play(device, format, stillCapture).Result;
            Dispatcher.CurrentDispatcher.BeginInvoke(started, result);
        }

        public void Stop()
        {
            if (_recordingFile != null)
                StopRecording();
            _timer?.Stop();
            _timer = null;
        }

        public void Pause()
        {
            _timer?.Stop();
        }

        public void Resume()
        {
            _timer?.Start();
        }

        /// <summary>
        /// Creates the named file and keeps no encoded video; false when not playing, already
        /// recording, or the file cannot be created.
        /// </summary>
        public bool StarRecording(string fileName, VideoFileFormat profile = VideoFileFormat.Wmv, double speed = 1, int quality = 3, int frameInterval = 0, int fps = 15, AudioDevice audio = null, IDrawingCanvas canvas = null, Transform transform = null)
        {
            if (_timer == null || _recordingFile != null || !ScreenRecorder.CreateFile(fileName))
                return false;
            _recordingFile = fileName;
            return true;
        }

        public void StopRecording(Action completed = null)
        {
            _recordingFile = null;
            completed?.Invoke();
        }

        // No video is encoded, so there is nothing to hold back while paused.
        public void PauseRecording()
        {
        }

        public void ResumeRecording()
        {
        }

        /// <summary>
        /// A frozen copy of the current frame, or null when the camera is not playing.
        /// </summary>
        public Task<BitmapSource> CaptureFullFrame()
        {
            if (_timer == null)
                return Task.FromResult<BitmapSource>(null);
            WriteableBitmap frame = _output.Clone();
            frame.Freeze();
            return Task.FromResult<BitmapSource>(frame);
        }

        public VideoPropertyValue GetQualityProperty(VideoProcAmpProperty property)
        {
            return Get(Device?.Quality, property);
        }

        public void SetQualityProperty(VideoProcAmpProperty property, VideoPropertyValue value)
        {
            Set(Device?.Quality, property, value);
        }

        public VideoPropertyValue GetCameraControlProperty(CameraControlProperty property)
        {
            return Get(Device?.Controls, property);
        }

        public void SetCameraControlProperty(CameraControlProperty property, VideoPropertyValue value)
        {
            Set(Device?.Controls, property, value);
        }

        private static VideoPropertyValue Get<T>(Dictionary<T, VideoPropertyValue> values, T property)
        {
            if (values == null)
                return null;
            lock (values)
                return values.TryGetValue(property, out VideoPropertyValue value) ? value.Copy() : null;
        }

        private static void Set<T>(Dictionary<T, VideoPropertyValue> values, T property, VideoPropertyValue value)
        {
            if (values == null)
                return;
            lock (values)
            {
                if (values.TryGetValue(property, out VideoPropertyValue stored))
                {
                    stored.Current = value.Current;
                    stored.IsAuto = value.IsAuto;
                }
            }
        }
    }

    public class ScreenRecorder : IDisposable
    {
        private string _path;

        /// <summary>
        /// Creates the named file and keeps no encoded video; false when it cannot be created.
        /// </summary>
        public bool Start(string path, VideoFileFormat format, int fps, int quality, object overlay = null)
        {
            if (_path != null || !CreateFile(path))
                return false;
            _path = path;
            return true;
        }

        public void Stop()
        {
            _path = null;
        }

        public void Dispose()
        {
            Stop();
        }

        internal static bool CreateFile(string path)
        {
            try
            {
                File.Create(path).Dispose();
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
