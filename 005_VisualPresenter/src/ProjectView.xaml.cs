/*
 * Mirrors another window's live element: ConnectToCamera paints videoSurface with a VisualBrush of
 * it, sized to the element's current rendered size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VideoCapture;

namespace VisualPresenter
{
    /// <summary>
    /// Interaction logic for ProjectView.xaml
    /// </summary>

    public partial class ProjectView : Window
    {
        public ProjectView()
        {
            InitializeComponent();
        }

        public void ConnectToCamera(FrameworkElement videoElement)
        {
            VisualBrush camBrush = new VisualBrush(videoElement);
            camBrush.Stretch = Stretch.None;
            videoSurface.Fill = camBrush;
            // ActualWidth and ActualHeight stay zero until the element has been laid out, so
            // calling this earlier leaves the surface with no size.
            videoSurface.Width = videoElement.ActualWidth;
            videoSurface.Height = videoElement.ActualHeight;
        }
    }
}
