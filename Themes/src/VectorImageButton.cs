using System.Windows;
using System.Windows.Controls;

namespace Themes;

/// <summary>
/// Flat button that shows its content (a vector drawing or text).
/// </summary>
public class VectorImageButton : Button
{
    static VectorImageButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(VectorImageButton), new FrameworkPropertyMetadata(typeof(VectorImageButton)));
    }
}
