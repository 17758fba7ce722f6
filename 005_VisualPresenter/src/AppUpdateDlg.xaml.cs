using System.Reflection;
using System.Windows;

namespace VisualPresenter
{
    /// <summary>
    /// Shows the running version; there is no update service to ask, so no update is offered.
    /// </summary>
    public partial class AppUpdateDlg : Window
    {
        public AppUpdateDlg()
        {
            InitializeComponent();
            versionText.Text = string.Format("{0} {1}", VisualPresenter.Properties.Resources.ProductName, Assembly.GetExecutingAssembly().GetName().Version);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
