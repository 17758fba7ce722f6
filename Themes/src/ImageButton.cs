/*
 * A Button with an image, a text label and a Badge value, using its own default style. Source is
 * pushed into the template's PART_Image whenever it changes and again when the template is
 * applied. Label is copied into PART_Label only when the template is applied.
 */
namespace Themes
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public class ImageButton : Button
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source",
            typeof(ImageSource),
            typeof(ImageButton),
            new FrameworkPropertyMetadata(null, (o, e) => ((ImageButton)o).OnSourceChanged()));

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            "Label",
            typeof(string),
            typeof(ImageButton));

        public static readonly DependencyProperty BadgeProperty = DependencyProperty.Register(
            "Badge",
            typeof(object),
            typeof(ImageButton),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        static ImageButton()
        {
            // Makes the theme look up the style keyed by ImageButton rather than the plain Button
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        [Bindable(true)]
        [Category("Content")]
        public object Badge
        {
            get { return GetValue(BadgeProperty); }
            set { SetValue(BadgeProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (Source != null)
            {
                OnSourceChanged();
            }

            TextBlock label = GetTemplateChild("PART_Label") as TextBlock;
            // A null or empty Label collapses the text part, so only the image takes space.
            if (string.IsNullOrEmpty(Label))
            {
                label.Visibility = Visibility.Collapsed;
            }
            else
            {
                label.Text = Label;
            }

            // Reset on every template application, so Tab navigation skips the button.
            IsTabStop = false;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // When Focusable, gives the button logical focus within its focus scope before normal
            // click handling runs.
            if (Focusable)
            {
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), this);
            }

            base.OnMouseDown(e);
        }

        private void OnSourceChanged()
        {
            if (Source != null)
            {
                Image image = GetTemplateChild("PART_Image") as Image;
                if (image != null)
                {
                    image.Source = Source;
                }
            }
        }
    }
}
