/*
 * Keeps the integer SelectedIndex, which binds two-way by default, in step with the toggle's
 * IsChecked. A new index sets the check state, and checking or unchecking writes 1 or 0 back.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Themes;

/// <summary>
/// Choice between two built-in positions: SelectedIndex 0 (unchecked) or 1 (checked).
/// </summary>
public class TwowaySwitch : ToggleButton
{
    /// <summary>
    /// Only 1 checks; any other value unchecks. SelectedIndex 2, for example, shows unchecked yet
    /// stays 2 until the user toggles.
    /// </summary>
    public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
        "SelectedIndex",
        typeof(int),
        typeof(TwowaySwitch),
        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (o, e) => ((TwowaySwitch)o).IsChecked = (int)e.NewValue == 1));

    static TwowaySwitch()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TwowaySwitch), new FrameworkPropertyMetadata(typeof(TwowaySwitch)));
    }

    public int SelectedIndex
    {
        get { return (int)GetValue(SelectedIndexProperty); }
        set { SetValue(SelectedIndexProperty, value); }
    }

    protected override void OnChecked(RoutedEventArgs e)
    {
        base.OnChecked(e);
        SelectedIndex = 1;
    }

    protected override void OnUnchecked(RoutedEventArgs e)
    {
        base.OnUnchecked(e);
        SelectedIndex = 0;
    }
}
