using System.Windows;

namespace DotCamViewer
{
    /// <summary>
    /// Meeting dialog; its DataContext is the ZoomAppController that opens it.
    /// </summary>
    public partial class ZoomMeetingView : Window
    {
        public ZoomMeetingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Click is raised before the button's command runs, so starting or joining a meeting still
        /// happens after the dialog closes.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
