/*
 * A templated control that edits a TimeSpan through three NumericUpDown template parts for hours,
 * minutes and seconds. OnApplyTemplate finds the parts by name, and TimePartChanged rebuilds Value
 * from all three. Each real change of the Value dependency property raises the bubbling
 * ValueChanged routed event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VisualPresenter
{
	/// <summary>
	/// Interaction logic for TimeSpanControl.xaml
	/// </summary>
	public partial class TimeSpanControl : Control
	{
		private NumericUpDown _hour;
		private NumericUpDown _minute;
		private NumericUpDown _second;

		public static readonly DependencyProperty ValueProperty;
		public static readonly RoutedEvent ValueChangedEvent;

		static TimeSpanControl()
		{
			// The default is zero. WPF calls ValuePropertyChanged only when the new value differs
			// from the old one, so setting an equal TimeSpan raises no event.
			ValueProperty = DependencyProperty.Register("Value", typeof(TimeSpan), typeof(TimeSpanControl), new PropertyMetadata(TimeSpan.FromTicks(0), ValuePropertyChanged));
			ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimeSpanControl));

			// Points the default style lookup at this type, so its theme template provides
			// PART_Hour, PART_Minute and PART_Second.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeSpanControl), new FrameworkPropertyMetadata(typeof(TimeSpanControl)));
		}

		public TimeSpan Value
		{
			get { return (TimeSpan)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		private static void ValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (TimeSpanControl)d;
			obj.OnValueChanged();
		}

		public event RoutedEventHandler ValueChanged
		{
			add { AddHandler(ValueChangedEvent, value); }
			remove { RemoveHandler(ValueChangedEvent, value); }
		}

		public TimeSpanControl()
		{
			this.InitializeComponent();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// A missing or differently typed part leaves its field null, but TimePartChanged reads
			// all three.
			_hour = GetTemplateChild("PART_Hour") as NumericUpDown;
			_minute = GetTemplateChild("PART_Minute") as NumericUpDown;
			_second = GetTemplateChild("PART_Second") as NumericUpDown;
		}

		private void TimePartChanged(object sender, RoutedEventArgs e)
		{
			// The TimeSpan constructor carries overflow into larger units, e.g. 0 h, 90 min, 0 s
			// becomes 1:30:00.
			Value = new TimeSpan(_hour.Value, _minute.Value, _second.Value);
		}

		private void OnValueChanged()
		{
			RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
		}
	}
}
