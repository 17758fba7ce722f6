/*
 * Implements an integer spin control whose template supplies a TextBox named PART_Value plus
 * increase and decrease handlers. Value is an int dependency property, default 0, shown in the box
 * through a binding made in OnApplyTemplate, and every actual change raises the bubbling
 * ValueChanged routed event. Buttons step Value by one, typed characters are limited to digits,
 * and each text change is parsed and clamped to MinValue..MaxValue before being stored in Value.
 */
namespace VisualPresenter
{
    using System;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// Numeric.xaml 的交互逻辑
    /// </summary>
    public partial class Numeric : Control
    {
        /// <summary>
        /// 标识 Value 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(Numeric), new PropertyMetadata(0, new PropertyChangedCallback(ValuePropertyChanged)));

        /// <summary>
        /// 标识 Value 路由事件。
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Numeric));

        private TextBox _tbValue;

        static Numeric()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Numeric), new FrameworkPropertyMetadata(typeof(Numeric)));
        }

        /// <summary>
        /// 获取或设置控件的值。
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// WPF invokes this only when the stored value really changes, so assigning the same number
        /// again raises no ValueChanged.
        /// </summary>
        private static void ValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Numeric)d).OnValueChanged();
        }

        /// <summary>
        /// 发生 Value 值更改时引发。
        /// </summary>
        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// 获取或设置控件的最大值。
        /// </summary>
        public int MaxValue
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置控件的最小值。
        /// </summary>
        public int MinValue
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化 Numeric 类。
        /// </summary>
        public Numeric()
        {
            InitializeComponent();

            // Defaults allow any non-negative int; attributes set in markup are applied after the
            // constructor and replace them.
            this.MaxValue = int.MaxValue;
            this.MinValue = 0;
        }

        /// <summary>
        /// 当应用模板时执行。
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _tbValue = GetTemplateChild("PART_Value") as TextBox;
            Binding binding = new Binding("Value") { Source = this };
            // The binding's Source is this control itself, independent of any DataContext the box
            // inherits.
            _tbValue.SetBinding(TextBox.TextProperty, binding);
        }

        private void Increase_Click(object sender, RoutedEventArgs e)
        {
            // Clamped at MaxValue: with MaxValue 10, Value 9 becomes 10 and a further click leaves
            // it at 10.
            this.Value = Math.Min(this.Value + 1, this.MaxValue);
        }

        private void Decrease_Click(object sender, RoutedEventArgs e)
        {
            this.Value = Math.Max(this.Value - 1, this.MinValue);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            // Any character outside 0 to 9 marks the input handled, which cancels it, so '7' is
            // accepted while '-' or '.' is dropped; a minus sign cannot be typed.
            e.Handled = regex.IsMatch(e.Text);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int val = 0;

            // Parsing fails for empty text and for digit strings beyond int range, and both fall
            // back to MinValue; with MaxValue 100, typing '250' gives 100.
            if (int.TryParse(((TextBox)sender).Text, out val))
            {
                if (val > this.MaxValue)
                {
                    val = this.MaxValue;
                }
                else if (val < this.MinValue)
                {
                    val = this.MinValue;
                }
            }
            else
            {
                val = this.MinValue;
            }

            // Writing back updates the bound text, so an out-of-range entry is replaced by the
            // clamped number; when Value already held that number the text is replaced here.
            this.Value = val;
            // Empty text stays empty even though Value was set to MinValue, so the user can clear
            // the box before typing.
            if (((TextBox)sender).Text.Length > 0 && ((TextBox)sender).Text != val.ToString())
                ((TextBox)sender).Text = val.ToString();
        }

        private void OnValueChanged()
        {
            RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
        }
    }
}
