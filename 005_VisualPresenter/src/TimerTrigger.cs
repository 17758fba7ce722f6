/*
 * Fires a callback once per interval, counted in whole seconds, until it has fired maxCount times.
 * Start resets Counter, loads Tick with the interval's seconds and runs a one-second dispatcher
 * timer that decrements Tick. When Tick reaches zero the timer fires the callback, bumps Counter,
 * and either reloads Tick or calls Stop, which also runs onStopped. Pause and Resume stop and
 * restart the timer without touching Tick.
 */
using System;
using System.Windows;
using Common;
using System.Windows.Threading;

namespace VisualPresenter
{
	public class TimerTrigger : Trigger
	{
		DispatcherTimer _timer;
		TimeSpan _interval;
		int _maxCount;

		Action _onStopped;

		public TimerTrigger(TimeSpan interval, int maxCount, Action onStopped)
		{
			_interval = interval;
			_maxCount = maxCount;
			_onStopped = onStopped;
		}

		public override void Start(Action onTriggered)
		{
			_timer = new System.Windows.Threading.DispatcherTimer()
			{
				Interval = TimeSpan.FromSeconds(1),
			};
			_timer.Tick += (s, e) =>
			{
				// The action fires when the countdown reaches 0: every 5 ticks of one second for an
				// interval of 5 s.
				if (--Tick <= 0)
				{
					onTriggered();
					// A maxCount of 0 or less stops after the first firing. An interval under one
					// second loads Tick with 0, so the callback fires every second.
					if (++Counter >= _maxCount) Stop();
					else Tick = (int)_interval.TotalSeconds;
				}
			};
			Counter = 0;
			Tick = (int)_interval.TotalSeconds;
			State = TriggerState.Countingdown;
			_timer.Start();
		}

		/// <summary>
		/// Start must have run first, because _timer is created there; Pause and Resume have the
		/// same need.
		/// </summary>
		public override void Stop()
		{
			_timer.Stop();
			_onStopped();
		}

		public override void Pause()
		{
			_timer.Stop();
		}

		public override void Resume()
		{
			_timer.Start();
		}
	}
}
