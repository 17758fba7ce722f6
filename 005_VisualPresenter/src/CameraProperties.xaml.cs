/*
 * A panel of sliders and auto switches that drive the camera's brightness, contrast, saturation,
 * focus, exposure and white balance through a HidController. On Loaded it sets the slider ranges,
 * takes the controller from a MainWindow DataContext, fills the controls from a clone of the saved
 * camera config, and only then attaches change handlers. Every later control change goes straight
 * to the device. Save copies the control values into ConfigManager.Config and writes it to disk.
 * Reset sends the saved values to the device again, and Default sends the library defaults without
 * saving them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TouchFusion.WritingPad;

namespace VisualPresenter
{
    /// <summary>
    /// Interaction logic for CameraProperties.xaml
    /// </summary>
    public partial class CameraProperties : UserControl
    {
        private VideoCapture.HidController _hidController;
        /// <summary>
        /// Clone of the saved camera settings; the manual slider handlers record their values here,
        /// but SaveButton_Click builds its config from the controls instead.
        /// </summary>
        private VideoCapture.HidConfig _config;

        public CameraProperties()
        {
            InitializeComponent();
            Loaded += (s,e)=> 
            {
                InitializeRange();
                // Without a DataContext no controller is taken and no handlers are attached, so
                // the controls do nothing; a DataContext that is not a MainWindow makes the cast
                // throw.
                if (DataContext != null)
                {
                    _hidController = ((MainWindow)DataContext).HidController;
                    InitializeValues(_config = ConfigManager.Config.CameraConfig.Clone());
                    // Handlers are attached after the initial values are set, so filling the
                    // controls sends no commands to the device.
                    InitializeCallback();
                }
            };
        }

        /// <summary>
        /// Must run before InitializeValues: a WPF Slider coerces Value into its range, and its
        /// default range of 0 to 10 would clip the stored values.
        /// </summary>
        private void InitializeRange()
        {
            // Minimum and Maximum property values are only available after the Slider is loaded.
            brightness.Minimum = VideoCapture.HidConfig.BrightnessRange.Minimum;
            brightness.Maximum = VideoCapture.HidConfig.BrightnessRange.Maximum;
            contrast.Minimum = VideoCapture.HidConfig.ContrastRange.Minimum;
            contrast.Maximum = VideoCapture.HidConfig.ContrastRange.Maximum;
            saturation.Minimum = VideoCapture.HidConfig.SaturationRange.Minimum;
            saturation.Maximum = VideoCapture.HidConfig.SaturationRange.Maximum;
            focus.Minimum = VideoCapture.HidConfig.FocusRange.Minimum;
            focus.Maximum = VideoCapture.HidConfig.FocusRange.Maximum;
            exposure.Minimum = VideoCapture.HidConfig.ExposureRange.Minimum;
            exposure.Maximum = VideoCapture.HidConfig.ExposureRange.Maximum;
            wb.Minimum = VideoCapture.HidConfig.WhiteBalanceRange.Minimum;
            wb.Maximum = VideoCapture.HidConfig.WhiteBalanceRange.Maximum;
        }

        private void InitializeCallback()
        {
            brightness.ValueChanged += (s, e) => _hidController.SetBrightness((int)brightness.Value);
            contrast.ValueChanged += (s, e) => _hidController.SetContrast((int)contrast.Value);
            saturation.ValueChanged += (s, e) => _hidController.SetSaturation((int)saturation.Value);

            // Auto mode sends 0 as its value. Unchecking sends the slider's current value, so
            // going back to manual reapplies the manual setting.
            focusSwitch.Checked += (s, e) => _hidController.SetFocus(HidManager.HidAutoFocusMode.Auto, 0);
            focusSwitch.Unchecked += (s, e) => _hidController.SetFocus(HidManager.HidAutoFocusMode.Manaul, (int)focus.Value);
            // Moving a manual slider switches that setting to manual mode and clears its auto
            // switch, which fires Unchecked and sends the slider's value once more.
            focus.ValueChanged += (s, e) =>
            {
                // The assignment also records the manual value in the cloned config.
                _hidController.SetFocus(HidManager.HidAutoFocusMode.Manaul, _config.FocusValue = (int)focus.Value);
                focusSwitch.IsChecked = false;
            };

            exposureSwitch.Checked += (s, e) => _hidController.SetExposure(HidManager.HidAutoExposureMode.Auto, 0);
            exposureSwitch.Unchecked += (s, e) => _hidController.SetExposure(HidManager.HidAutoExposureMode.Manaul, (int)exposure.Value);
            exposure.ValueChanged += (s, e) =>
            {
                _hidController.SetExposure(HidManager.HidAutoExposureMode.Manaul, _config.ExposureValue = (int)exposure.Value);
                exposureSwitch.IsChecked = false;
            };

            wbSwitch.Checked += (s, e) => _hidController.SetWhiteBalance(HidManager.HidAutoWhiteBalanceMode.Auto, 0);
            wbSwitch.Unchecked += (s, e) => _hidController.SetWhiteBalance(HidManager.HidAutoWhiteBalanceMode.Manaul, (int)wb.Value);
            wb.ValueChanged += (s, e) =>
            {
                _hidController.SetWhiteBalance(HidManager.HidAutoWhiteBalanceMode.Manaul, _config.WhiteBalanceValue = (int)wb.Value);
                wbSwitch.IsChecked = false;
            };
        }

        private void InitializeValues(VideoCapture.HidConfig config)
        {
            brightness.Value = config.Brightness;
            contrast.Value = config.Contrast;
            saturation.Value = config.Saturation;
            focus.Value = config.FocusValue;
            focusSwitch.IsChecked = config.FocusMode == HidManager.HidAutoFocusMode.Auto;
            exposure.Value = config.ExposureValue;
            exposureSwitch.IsChecked = config.ExposureMode == HidManager.HidAutoExposureMode.Auto;
            wb.Value = config.WhiteBalanceValue;
            wbSwitch.IsChecked = config.WhiteBalanceMode == HidManager.HidAutoWhiteBalanceMode.Auto;
        }

        /// <summary>
        /// The device is updated first and the controls afterwards. Because the handlers are
        /// attached, refilling the controls sends values again. For focus, a changed slider value
        /// sends manual mode and unchecks the switch; if the default mode is auto, setting
        /// IsChecked true then sends auto. The device therefore ends in the default mode.
        /// </summary>
        private async void DefaultButton_Click(object sender, RoutedEventArgs e)
        {
            await _hidController.SetConfigAsync(VideoCapture.HidConfig.Default());

            InitializeValues(VideoCapture.HidConfig.Default());
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var config = ConfigManager.Config;
            // The camera config object is replaced rather than edited. A switch whose IsChecked is
            // false or null is saved as manual mode.
            config.CameraConfig = new VideoCapture.HidConfig
            {
                Brightness = (int)brightness.Value,
                Contrast = (int)contrast.Value,
                Saturation = (int)saturation.Value,
                FocusMode = focusSwitch.IsChecked.GetValueOrDefault() ? HidManager.HidAutoFocusMode.Auto : HidManager.HidAutoFocusMode.Manaul,
                FocusValue = (int)focus.Value,
                ExposureMode = exposureSwitch.IsChecked.GetValueOrDefault() ? HidManager.HidAutoExposureMode.Auto : HidManager.HidAutoExposureMode.Manaul,
                ExposureValue = (int)exposure.Value,
                WhiteBalanceMode = wbSwitch.IsChecked.GetValueOrDefault() ? HidManager.HidAutoWhiteBalanceMode.Auto : HidManager.HidAutoWhiteBalanceMode.Manaul,
                WhiteBalanceValue = (int)wb.Value,
            };

            ConfigManager.Config.Save();
            
            Submenu.CloseAny();
        }

        private async void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Sends the last saved settings to the device, then shows them in the controls, with
            // the same resends as DefaultButton_Click.
            await _hidController.SetConfigAsync(ConfigManager.Config.CameraConfig);

            InitializeValues(ConfigManager.Config.CameraConfig);
        }
    }
}
