using System.Windows.Controls;
using System.Windows.Data;

namespace TouchFusion.WritingPad
{
    /// <summary>
    /// Shows the current page of the WritingPadController that is its DataContext.
    /// </summary>
    public class WritingPadView : UserControl
    {
        public WritingPadView()
        {
            SetBinding(ContentProperty, new Binding("CurrentPage.RootCanvas"));
        }
    }
}
