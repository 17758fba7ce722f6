/*
 * Tests MotionDetector and TimerTrigger from VisualPresenter. The detector gets synthetic 64x48
 * ARGB frames; Detect compares each frame with the one before and calls back when more than a
 * tenth of it differs. The trigger tests pump a WPF dispatcher on the test thread with PushFrame,
 * so the trigger's timing can advance. Each run ends through a callback, a polling condition or a
 * time limit.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Threading;
using VisualPresenter;
using Xunit;

namespace Presenter.Tests
{
    public class MotionDetectorTests
    {
        /// <summary>
        /// Builds a uniform frame with a white rectangle painted on it; Rectangle.Empty leaves the
        /// whole frame in the background colour.
        /// </summary>
        static Bitmap Frame(Color background, Rectangle changed)
        {
            var bitmap = new Bitmap(64, 48, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(background);
                g.FillRectangle(Brushes.White, changed);
            }
            return bitmap;
        }

        [Fact]
        public void Reports_a_frame_that_differs_from_the_one_before_by_more_than_a_tenth()
        {
            var detector = new MotionDetector();
            int calls = 0;
            using (var still = Frame(Color.Black, Rectangle.Empty))
            // The right quarter changes: a pixel step other than the frame's 4 bytes never reaches it.
            using (var moved = Frame(Color.Black, new Rectangle(48, 0, 16, 48)))
            {
                // The first frame has nothing to compare against, so it only seeds the detector.
                detector.Detect(still, () => calls++);
                detector.Detect(still, () => calls++);
                Assert.Equal(0, calls);

                // The white quarter is 16x48 = 768 of 3072 pixels, 25%, well over the tenth.
                detector.Detect(moved, () => calls++);
                Assert.Equal(1, calls);

                // After a report the next frame only seeds the comparison again.
                detector.Detect(moved, () => calls++);
                detector.Detect(moved, () => calls++);
                Assert.Equal(1, calls);
            }
        }

        [Fact]
        public void Ignores_a_change_of_less_than_a_tenth_of_the_frame()
        {
            var detector = new MotionDetector();
            int calls = 0;
            using (var still = Frame(Color.Black, Rectangle.Empty))
            using (var small = Frame(Color.Black, new Rectangle(10, 10, 12, 12)))
            {
                detector.Detect(still, () => calls++);
                detector.Detect(small, () => calls++);
                Assert.Equal(0, calls);
            }
        }
    }

    public class TimerTriggerTests
    {
        [Fact]
        public void Fires_after_its_interval_counts_and_stops_itself_after_the_maximum()
        {
            var frame = new DispatcherFrame();
            int stopped = 0;
            var ticksAtFiring = new System.Collections.Generic.List<int>();
            var watch = Stopwatch.StartNew();
            TimerTrigger trigger = null;
            // The trigger has a two-second interval and a maximum of two firings; its stop
            // callback ends the pushed dispatcher frame.
            trigger = new TimerTrigger(TimeSpan.FromSeconds(2), 2, () => { stopped++; frame.Continue = false; });
            // Ends the frame after 20 s, so a trigger that never stops cannot hang the test.
            var guard = new DispatcherTimer { Interval = TimeSpan.FromSeconds(20) };
            guard.Tick += (s, e) => frame.Continue = false;
            guard.Start();

            // Reading Tick inside the fire callback records the countdown value at the moment of
            // firing.
            trigger.Start(() => ticksAtFiring.Add(trigger.Tick));
            Assert.Equal(TriggerState.Countingdown, trigger.State);
            Dispatcher.PushFrame(frame);
            guard.Stop();

            // Each firing comes when the two-second countdown reaches 0, not a tick later.
            Assert.Equal(new[] { 0, 0 }, ticksAtFiring);
            // Counter equals the maximum of two firings.
            Assert.Equal(2, trigger.Counter);
            Assert.Equal(1, stopped);
            // Two two-second countdowns take about 4 s; a lower bound of 3.5 s shows the intervals
            // were really waited out.
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(3.5), watch.Elapsed.ToString());
        }

        [Fact]
        public void Pause_holds_the_countdown_and_resume_carries_on()
        {
            int fired = 0, stopped = 0;
            var trigger = new TimerTrigger(TimeSpan.FromSeconds(1), 1, () => stopped++);
            trigger.Start(() => fired++);
            trigger.Pause();
            RunDispatcher(TimeSpan.FromSeconds(2.5), () => false);
            Assert.Equal(0, fired);
            // The one-second countdown stays at 1 while the dispatcher runs for 2.5 s in the
            // paused state.
            Assert.Equal(1, trigger.Tick);

            trigger.Resume();
            // Runs for up to 10 s, stopping as soon as the trigger's stop callback has run.
            RunDispatcher(TimeSpan.FromSeconds(10), () => stopped > 0);
            Assert.Equal(1, fired);
            Assert.Equal(1, stopped);
        }

        /// <summary>
        /// Pumps the dispatcher on the current thread and checks every 50 ms whether done returns
        /// true or the limit has passed; either one ends the frame.
        /// </summary>
        static void RunDispatcher(TimeSpan limit, Func<bool> done)
        {
            var frame = new DispatcherFrame();
            var watch = Stopwatch.StartNew();
            var poll = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            poll.Tick += (s, e) => frame.Continue = !done() && watch.Elapsed < limit;
            poll.Start();
            Dispatcher.PushFrame(frame);
            poll.Stop();
        }
    }
}
