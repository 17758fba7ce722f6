/*
 * Relays a toggle's state to the main window: checking executes EnterMultiSplit and unchecking
 * executes ExitMultiSplit, both with a null parameter.
 */
namespace VisualPresenter
{
    using System.Windows.Controls;
    using System.Windows;

    /// <summary>
    /// MultiSplit.xaml 的交互逻辑
    /// </summary>
    public partial class MultiSplit : UserControl
    {
        public MultiSplit()
        {
            InitializeComponent();
        }

        private void Switch_Checked(object sender, RoutedEventArgs e)
        {
            // The DataContext must be a MainWindow; any other object makes this cast throw.
            var mainWindow = (MainWindow)this.DataContext;
            mainWindow.EnterMultiSplit.Execute(null);
        }

        private void Switch_Unchecked(object sender, RoutedEventArgs e)
        {
            var mainWindow = (MainWindow)this.DataContext;
            mainWindow.ExitMultiSplit.Execute(null);
        }
    }
}
