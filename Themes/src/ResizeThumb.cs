using System.Windows;
using System.Windows.Controls.Primitives;

namespace Themes;

/// <summary>
/// Grip in a window corner; the owner resizes on DragDelta.
/// </summary>
public class ResizeThumb : Thumb
{
    static ResizeThumb()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeThumb), new FrameworkPropertyMetadata(typeof(ResizeThumb)));
    }
}
