using System.Windows;
using System.Windows.Controls.Primitives;

namespace Themes;

/// <summary>
/// On/off switch: a toggle button drawn as a sliding switch.
/// </summary>
public class SwitchButton : ToggleButton
{
    static SwitchButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SwitchButton), new FrameworkPropertyMetadata(typeof(SwitchButton)));
    }
}
