using System.Windows.Controls;

namespace ArchiveManager
{
    /// <summary>
    /// The archive browser; its DataContext is an ArchiveController.
    /// </summary>
    public partial class ArchiveView : UserControl
    {
        public ArchiveView()
        {
            InitializeComponent();
        }
    }
}
