/*
 * Panel that configures and starts a multi-scan run, triggered either by a fixed timer or by
 * motion seen by the camera. On load it fills its controls from the settings stored on the main
 * window. When Start is clicked it writes the edited values back, builds the chosen trigger and
 * hands it to the main window. The trigger's stop callback ends the run and hides the stop button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TouchFusion.WritingPad;

namespace VisualPresenter
{
    /// <summary>
    /// Interaction logic for MultiScan.xaml
    /// </summary>
    public partial class MultiScan : UserControl
    {
        public static readonly RoutedEvent StartEvent = EventManager.RegisterRoutedEvent("Start", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiScan));
        public event RoutedEventHandler Start
        {
            add { AddHandler(StartEvent, value); }
            remove { RemoveHandler(StartEvent, value); }
        }

        /// <summary>
        /// Interval, Countdown and Reactive are read as seconds when the trigger is built.
        /// </summary>
        public static MultScanConfig DefaultConfig = new MultScanConfig()
        {
            Countdown = 5,
            Reactive = 2,
            Interval = 3,
            MaxCount = 999,
            Landscape = false,
            SaveAsPDF = false
        };

        Trigger _trigger;

        public MultiScan()
        {
            InitializeComponent();

            // Refresh multiscan settings on startup
            Loaded += (s, e) =>
            {
                // The DataContext must be the MainWindow, or this cast throws.
                MultScanConfig setting = ((MainWindow)DataContext).MultiScanSettings;
                interval.Value = setting.Interval;
                maximum.Value = setting.MaxCount;
                countdown.Value = setting.Countdown;
                delay.Value = setting.Reactive;
                pdf.IsChecked = setting.SaveAsPDF;
                orientation.IsChecked = setting.Landscape;                
            };
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            MultScanConfig setting = ((MainWindow)DataContext).MultiScanSettings;
            // Each assignment inside the constructor arguments both stores the control's value in
            // the settings and passes it on. Index 0 picks the timer trigger; any other index
            // picks the motion trigger.
            if (Selector.SelectedIndex == 0)
            {
                _trigger = new TimerTrigger(
                    TimeSpan.FromSeconds(setting.Interval = interval.Value), 
                    (setting.MaxCount = maximum.Value), 
                    OnStopped);
            }
            else
            {
                _trigger = new MotionTrigger(
                        ((MainWindow)DataContext).Camera,
                        TimeSpan.FromSeconds(setting.Countdown = countdown.Value),
                        TimeSpan.FromSeconds(setting.Reactive = delay.Value),
                        OnStopped);
            }

            setting.SaveAsPDF = pdf.IsChecked.GetValueOrDefault();
            setting.Landscape = orientation.IsChecked.GetValueOrDefault();

            ((MainWindow)DataContext).StartMultiScan(_trigger);
            stopButton.Visibility = Visibility.Visible;
            Submenu.CloseAny();
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            _trigger.Stop();
            _trigger = null;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Submenu.CloseAny();
        }

        /// <summary>
        /// Passed to each trigger as its stop callback. It tells the main window the run is over
        /// and hides the stop button again.
        /// </summary>
        void OnStopped()
        {
            ((MainWindow)DataContext).StopMultiScan();
            stopButton.Visibility = Visibility.Collapsed;
        }

    }
}
