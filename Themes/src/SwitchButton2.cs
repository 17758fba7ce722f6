using System.Windows;
using System.Windows.Controls.Primitives;

namespace Themes;

/// <summary>
/// On/off switch used in the settings rows; same look as SwitchButton.
/// </summary>
public class SwitchButton2 : ToggleButton
{
    static SwitchButton2()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SwitchButton2), new FrameworkPropertyMetadata(typeof(SwitchButton2)));
    }
}
