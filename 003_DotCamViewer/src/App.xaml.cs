using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace DotCamViewer
{
    public partial class App : Application
    {
        /// <summary>
        /// Shows an exception the UI thread did not handle, with the program's name and version for
        /// support, and keeps the program running.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            ExceptionMessage message = new ExceptionMessage();
            message.TriageInfo.Text = e.Exception.ToString();
            message.SupportInfo.Text = string.Format("{0} {1}", name.Name, name.Version);
            message.ShowDialog();
            e.Handled = true;
        }
    }
}
