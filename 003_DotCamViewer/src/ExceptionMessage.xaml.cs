using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DotCamViewer
{
    /// <summary>
    /// Interaction logic for ExceptionMessage.xaml
    /// </summary>
    public partial class ExceptionMessage : Window
    {
        public ExceptionMessage()
        {
            InitializeComponent();
            // At design time the app's main window is not this program's, so the owner is set only
            // at run time; CenterOwner needs it.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.Owner = Application.Current.MainWindow;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only TriageInfo is copied; SupportInfo is never copied.
            Clipboard.SetText(this.TriageInfo.Text);
        }

        /// <summary>
        /// With WindowStyle None there is no title bar, so dragging the border with the left button
        /// moves the window.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
    }
}
