using System.Windows;
using System.Windows.Controls;

namespace Themes;

/// <summary>
/// Flat radio button that shows its content (a vector drawing or text) and marks the checked one.
/// </summary>
public class VectorRadioButton : RadioButton
{
    static VectorRadioButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(VectorRadioButton), new FrameworkPropertyMetadata(typeof(VectorRadioButton)));
    }
}
