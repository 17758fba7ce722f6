/*
 * Adds an image, text labels and a badge to a radio button, with the image switching on the
 * checked state. The static constructor registers the dependency properties that hold these
 * values. OnApplyTemplate copies them into the template parts PART_Image, PART_Label and
 * PART_LabelChecked. The check and uncheck handlers refresh only the image. A part the template
 * lacks is skipped without error.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Themes;

public class ImageRadioButton : RadioButton
{
    public static readonly DependencyProperty SourceProperty;
    public static readonly DependencyProperty SourceCheckedProperty;
    public static readonly DependencyProperty LabelProperty;
    public static readonly DependencyProperty LabelCheckedProperty;
    public static readonly DependencyProperty BadgeProperty;

    /// <summary>
    /// Overriding the default style key makes WPF look for a style keyed by this type, which
    /// supplies the template and its named parts.
    /// </summary>
    static ImageRadioButton ()
    {
        SourceProperty = DependencyProperty.Register("Source", typeof (ImageSource), typeof (ImageRadioButton));
        SourceCheckedProperty = DependencyProperty.Register("SourceChecked", typeof (ImageSource), typeof (ImageRadioButton));
        LabelProperty = DependencyProperty.Register("Label", typeof (string), typeof(ImageRadioButton));
        LabelCheckedProperty = DependencyProperty.Register("LabelChecked", typeof (string), typeof (ImageRadioButton));
        BadgeProperty = DependencyProperty.Register("Badge", typeof(object), typeof(ImageRadioButton), new FrameworkPropertyMetadata(null));
        DefaultStyleKeyProperty.OverrideMetadata(typeof (ImageRadioButton), new FrameworkPropertyMetadata(typeof(ImageRadioButton)));
    }

    public ImageSource Source
    {
        get { return (ImageSource) GetValue(SourceProperty); }
        set { SetValue(SourceProperty, value); }
    }

    public ImageSource SourceChecked
    {
        get { return (ImageSource) GetValue(SourceCheckedProperty); }
        set { SetValue(SourceCheckedProperty, value); }
    }

    public string Label
    {
        get { return (string) GetValue(LabelProperty); }
        set { SetValue(LabelProperty, value); }
    }

    public string LabelChecked
    {
        get { return (string) GetValue(LabelCheckedProperty); }
        set { SetValue(LabelCheckedProperty, value); }
    }

    [Bindable(true)]
    [Category("Content")]
    public object Badge
    {
        get { return GetValue(BadgeProperty); }
        set { SetValue(BadgeProperty, value); }
    }

    /// <summary>
    /// Template children exist only from here on. Source and Label have no change callbacks, so
    /// later edits are not copied until the template is reapplied. The image also refreshes when
    /// the check state changes.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        SetImage();
        SetLabel();

        // A local value set after the template loads outranks any style setter, which keeps the
        // button out of tab navigation.
        IsTabStop = false;

    }

    protected override void OnChecked(RoutedEventArgs e)
    {
        base.OnChecked(e);
        SetImage();
    }

    protected override void OnUnchecked(RoutedEventArgs e)
    {
        base.OnUnchecked(e);
        SetImage();
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        // Marks this button as focused within its focus scope before the base handler processes
        // the press.
        if (Focusable) FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), this); // otherwise control.Focus() doesn't properly remove focus

        base.OnMouseDown(e);
    }

    private void SetImage()
    {
        if (GetTemplateChild("PART_Image") is Image image)
        {
            // An indeterminate state (null) counts as unchecked. For example, IsChecked true with
            // SourceChecked null still shows Source.
            image.Source = IsChecked == true && SourceChecked != null ? SourceChecked : Source;
        }
    }

    private void SetLabel()
    {
        if (GetTemplateChild("PART_Label") is TextBlock label)
        {
            if (string.IsNullOrEmpty(Label)) label.Visibility = Visibility.Collapsed;
            else label.Text = Label;
        }

        // The checked label falls back to Label: LabelChecked empty and Label "On" shows "On". If
        // both are empty, the part is collapsed.
        if (GetTemplateChild("PART_LabelChecked") is TextBlock labelChecked)
        {
            if (string.IsNullOrEmpty(LabelChecked)) 
            {
                if (string.IsNullOrEmpty(Label)) labelChecked.Visibility = Visibility.Collapsed;
                else labelChecked.Text = Label;
            }
            else labelChecked.Text = LabelChecked;
        }

    }
}
