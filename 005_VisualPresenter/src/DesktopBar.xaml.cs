/*
 * Small tool window that places itself in the bottom-right corner of the work area once it has
 * rendered. It can be dragged with the left button or minimized. It opens at most one
 * DesktopMarker in screen-recording mode, hands ownership back and forth with it, and closes it
 * when the bar itself closes.
 */
using System.Windows;
using System.Windows.Input;
using TouchFusion.WritingPad;

namespace VisualPresenter
{
    /// <summary>
    /// Interaction logic for DesktopBar.xaml
    /// </summary>
    public partial class DesktopBar : System.Windows.Window
    {
        private DesktopMarker _desktopMarker;
        public DesktopBar()
        {
            InitializeComponent();
            ContentRendered += (s, e) =>
            {
                SetLocation();
            };
            Closing += (s, e) =>
            {
                if (_desktopMarker != null)
                {
                    _desktopMarker.Close();
                }
            };
        }

        private void SetLocation()
        {
            Rect rectArea = SystemParameters.WorkArea;
            // RenderSize is only known after rendering, hence the ContentRendered hook. Example: a
            // 1920x1040 work area at 0,0 and a 200x60 window give Left 1720 and Top 980.
            this.Left = rectArea.X + (rectArea.Width - this.RenderSize.Width);
            this.Top = rectArea.Y + (rectArea.Height - this.RenderSize.Height);
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void RootBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void AnnotationButton_Click(object sender, RoutedEventArgs e)
        {

            // While a marker is open, further clicks do nothing; the Closed handler clears the
            // field so a new one can be opened.
            if (_desktopMarker != null)
            {
                return;
            }
            // The marker takes over the bar's owner. Once its handle exists, the bar becomes owned
            // by the marker. On Closing, before the marker goes away, the bar gets the marker's
            // owner back.
            _desktopMarker = new DesktopMarker { Owner = this.Owner, ScreenRecordingMode = true };
            _desktopMarker.SourceInitialized += (s, ee) =>
            {
                this.Owner = _desktopMarker;
            };
            _desktopMarker.Closing += (s, ee) =>
            {
                this.Owner = _desktopMarker.Owner;
            };
            _desktopMarker.Closed += (s, ee) =>
            {
                _desktopMarker = null;
            };
            _desktopMarker.Show();
        }
    }
}
