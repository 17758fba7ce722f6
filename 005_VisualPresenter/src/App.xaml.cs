using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace VisualPresenter
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shows an exception the UI thread did not handle, with the program's name and version
        /// for support, and keeps the program running.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var message = new ExceptionMessage();
            message.TriageInfo.Text = e.Exception.ToString();
            message.SupportInfo.Text = string.Format("{0} {1}", VisualPresenter.Properties.Resources.ProductName, Assembly.GetExecutingAssembly().GetName().Version);
            message.ShowDialog();
            e.Handled = true;
        }
    }
}
