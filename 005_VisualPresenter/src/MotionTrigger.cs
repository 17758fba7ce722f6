/*
 * Fires a callback once motion is seen in the camera video and a countdown runs out, then ignores
 * motion for a while. Start builds a new MotionDetector and two dispatcher timers that share the
 * inherited State and Tick. The 200 ms timer samples a 320-pixel-wide copy of the frame only while
 * State is Yield, and detected motion switches State to Countingdown. The one-second timer counts
 * Tick down to the trigger, then counts it up through the suppression time and returns to Yield.
 * Stop halts both timers and reports through onStopped.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common;
using VideoCapture;
using System.Windows.Threading;

namespace VisualPresenter
{
	public class MotionTrigger : Trigger
	{
		MotionDetector _detector;
		DispatcherTimer _timer;
		DispatcherTimer _countdownTimer;

		VideoCamera _camera;

		TimeSpan _countdown;
		TimeSpan _suppress;

		Action _onStopped;

		public MotionTrigger(VideoCamera camera, TimeSpan countdown, TimeSpan suppress, Action onStopped)
		{
			_camera = camera;
			_countdown = countdown;
			_suppress = suppress;
			_onStopped = onStopped;
		}

		public override void Start(Action onTriggered)
		{
			_detector = new MotionDetector();

			// 5fpsで動体検知する
			_timer = new DispatcherTimer()
			{
				Interval = TimeSpan.FromMilliseconds(200),
			};
			_timer.Tick += (s, e) =>
			{
				if (this.State == TriggerState.Yield)
				{
					// Scales the sampled frame to 320 pixels wide while keeping its aspect ratio,
					// e.g. 640-pixel video gives 0.5.
					var scale = 320.0 / _camera.VideoOutput.Width;
					var frame = BitmapSourceHelper.BitmapFromSource(new TransformedBitmap(_camera.VideoOutput, new ScaleTransform(scale, scale)), false);
					_detector.Detect(
						frame,
						() =>
						{
							// Detected motion starts a countdown of _countdown seconds, handled by
							// _countdownTimer.
							State = TriggerState.Countingdown;
							Tick = (int)_countdown.TotalSeconds;
						});
					// The detector keeps its own grayscale copy, so the frame is released here.
					frame.Dispose();
				}
			};
			_countdownTimer = new DispatcherTimer
			{
				Interval = TimeSpan.FromSeconds(1),
			};
			_countdownTimer.Tick += (s, e) =>
			{
				// Every state other than Countingdown takes the else branch. In Suppressed, Tick
				// climbs from 0, so a suppress time of 5 s returns to Yield on the sixth tick. In
				// Yield the count also climbs, but it only rewrites the same state until motion
				// resets Tick.
				if (State == TriggerState.Countingdown)
				{
					// The post-decrement compares the old value, so a countdown of 3 s fires on
					// the fourth tick (3, 2, 1, 0). That leaves Tick at -1, and it is then reset
					// to 0 for the suppression count.
					if (this.Tick-- == 0)
					{
						onTriggered();
						this.Counter++;
						this.State = TriggerState.Suppressed;
						this.Tick = 0;
					}
				}
				else if (++this.Tick > (int)_suppress.TotalSeconds)
				{
					State = TriggerState.Yield;
				}
			};
			// Sampling happens only in Yield, so State must be set before the timers start.
			State = TriggerState.Yield;
			Counter = 0;
			_timer.Start();
			_countdownTimer.Start();
		}

		public override void Stop()
		{
			_timer.Stop();
			_countdownTimer.Stop();
			// Start must have run first, because both timers are created there.
			_onStopped();
		}

		public override void Pause()
		{
			return;
		}

		public override void Resume()
		{
			return;
		}
	}
}
