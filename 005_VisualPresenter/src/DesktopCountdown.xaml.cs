/*
 * Shows a 3, 2, 1 countdown and closes itself on the third one-second tick of a DispatcherTimer
 * that starts when the window loads.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace VisualPresenter
{
    /// <summary>
    /// Interaction logic for DesktopCountdown.xaml
    /// </summary>
    public partial class DesktopCountdown : System.Windows.Window
    {
        private int _count = 3;

        public DesktopCountdown()
        {
            InitializeComponent();
            this.Loaded += (s, e) => 
            {
                SetupTimer();
            };
            displayText.Text = _count.ToString();
        }

        private void SetupTimer()
        {
            var dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
            dispatcherTimer.Tick += (s, e) => 
            {
                // Trace: the first tick shows 2 and the second shows 1. The third reaches 0, stops
                // the timer and calls Close, after which the text is still set to "0".
                _count--;
                if (_count == 0)
                {
                    dispatcherTimer.Stop();
                    Close();
                }
                displayText.Text = _count.ToString();
            };
            dispatcherTimer.Start();
        }
    }
}
