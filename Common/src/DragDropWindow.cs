using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace Common
{
    /// <summary>
    /// The picture that follows the cursor during a drag. It shows itself at once, lets the
    /// mouse through to the windows beneath, and stays until closed.
    /// </summary>
    public class DragDropWindow : Window
    {
        private readonly Point _offset;
        private bool _closed;

        public DragDropWindow(ImageSource image) : this(image, new Point())
        {
        }

        public DragDropWindow(ImageSource image, Point offset)
        {
            _offset = offset;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            IsHitTestVisible = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            Content = new Image { Source = image, Stretch = Stretch.None };
            SourceInitialized += (s, e) =>
            {
                // WS_EX_TRANSPARENT keeps the window out of hit testing, so the drop target
                // under the cursor is found.
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW);
            };
            Closed += (s, e) => _closed = true;
            Show();
            FollowCursor();
        }

        /// <summary>
        /// Moves the window to the screen cursor less the offset.
        /// </summary>
        public void FollowCursor()
        {
            if (_closed)
                return;
            POINT pt;
            if (!GetCursorPos(out pt))
                return;
            Point position = new Point(pt.X, pt.Y);
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null && source.CompositionTarget != null)
                position = source.CompositionTarget.TransformFromDevice.Transform(position);
            Left = position.X - _offset.X;
            Top = position.Y - _offset.Y;
        }

        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x20;
        private const int WS_EX_TOOLWINDOW = 0x80;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);
    }
}
