/*
 * Error dialog that the application's main window owns at run time. Ownership is skipped in the
 * designer. A button copies the TriageInfo text to the clipboard, and the border can be used to
 * drag the window.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace VisualPresenter
{
    /// <summary>
    /// Interaction logic for ExceptionMessage.xaml
    /// </summary>
    public partial class ExceptionMessage : Window
    {
        public ExceptionMessage()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Owner = Application.Current.MainWindow;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(TriageInfo.Text);
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
