/*
 * Provides an integer up-down control built from a template that contains a TextBox called
 * PART_Value. The int dependency property Value, default 0, is displayed in that box via a binding
 * created in OnApplyTemplate, and each real change raises the bubbling ValueChanged routed event.
 * Increase and decrease handlers move Value by one, and input is restricted to digits. Every text
 * change is parsed, clamped to MinValue..MaxValue and stored back in Value.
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
    /// NumericUpDown.xaml 的交互逻辑
    /// </summary>
    public partial class NumericUpDown : Control
    {
        /// <summary>
        /// 标识 Value 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(NumericUpDown), new PropertyMetadata(0, new PropertyChangedCallback(ValuePropertyChanged)));

        /// <summary>
        /// 标识 Value 路由事件。
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericUpDown));

        private TextBox _tbValue;

        static NumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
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
        /// The property system calls this only when the new value differs from the old one, so
        /// re-setting an equal number raises no event.
        /// </summary>
        private static void ValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericUpDown)d).OnValueChanged();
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
        /// 初始化 NumericUpDown 类。
        /// </summary>
        public NumericUpDown()
        {
            InitializeComponent();

            // The initial range is 0 to int.MaxValue; values assigned in XAML are applied after
            // this constructor runs and override these. Being CLR properties, MinValue and
            // MaxValue cannot be binding targets.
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
            // The binding's source is set explicitly to this control, so it ignores whatever
            // DataContext the TextBox inherits.
            _tbValue.SetBinding(TextBox.TextProperty, binding);
        }

        private void Increase_Click(object sender, RoutedEventArgs e)
        {
            this.Value = Math.Min(this.Value + 1, this.MaxValue);
        }

        private void Decrease_Click(object sender, RoutedEventArgs e)
        {
            // Floored at MinValue: with the default MinValue 0, a click at 3 gives 2, and a click
            // at 0 keeps Value at 0.
            this.Value = Math.Max(this.Value - 1, this.MinValue);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            // The pattern matches any non-digit run; a match sets Handled and discards the typed
            // text, so '5' gets through but '-', '+' or a space does not.
            e.Handled = regex.IsMatch(e.Text);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int val = 0;

            // TryParse rejects empty text and numbers too large for int, such as '3000000000', and
            // those fall back to MinValue; in-range text such as '42' with MaxValue 20 is cut to
            // 20.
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

            // Setting Value pushes the clamped number back into the box through the binding; when
            // Value already held that number the text is replaced here.
            this.Value = val;
            // The length test leaves a cleared box blank while Value already holds MinValue, so
            // the user can type a new number from scratch.
            if (((TextBox)sender).Text.Length > 0 && ((TextBox)sender).Text != val.ToString())
                ((TextBox)sender).Text = val.ToString();
        }

        private void OnValueChanged()
        {
            RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
        }
    }
}
