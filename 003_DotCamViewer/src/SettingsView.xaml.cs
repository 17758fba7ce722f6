/*
 * Shows the application settings in a user control. LoadConfig must run first: it fills the
 * camera, microphone and resolution lists from the connected devices, writes the config's values
 * into the controls, and keeps the config as the data context along with a closing callback. Save
 * copies the control values back into that same config object and passes it to the callback, and
 * Cancel passes null. Reset swaps in a default config for the same config file without calling
 * back. Video quality is listed in the reverse order of its stored number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using VideoCapture;

namespace DotCamViewer
{
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// Maps each list label to the frame height stored as the config's Resolution. The shown
        /// list keeps only heights the current camera offers, and Save looks the chosen label back
        /// up here.
        /// </summary>
        private Dictionary<string, int> ResolutionMapping = new Dictionary<string, int>
        {
            { "4K UHD", 2160 },
            { "4K- UHD", 1944 },
            { "1080P HD", 1080 },
            { "720P HD", 720 },
            { "1600x1200 UXGA", 1200 },
            { "1024x768 XGA", 768 },
            { "800x600 SVGA", 600 },
            { "640x480 VGA", 480 }
        };

        /// <summary>
        /// Set by LoadConfig and called by Save with the config or by Cancel with null, so
        /// LoadConfig must run before either button is used.
        /// </summary>
        private Action<AppConfig> _onClosing;

        public SettingsView()
        {
            InitializeComponent();
            videoQuality.ItemsSource = new string[] {
                Properties.Resources.Setting_Best,
                Properties.Resources.Setting_High,
                Properties.Resources.Setting_Medium,
                Properties.Resources.Setting_Low,
                Properties.Resources.Setting_Poor
            };
            extensionList.ItemsSource = new string[] { "JPG", "PNG", "TIF", "BMP", "GIF", "PDF" };
            flickerRemoval.ItemsSource = new string[] { "Disabled", "50 Hz", "60 Hz" };
            recordResolutions.ItemsSource = new string[] { "Auto", "360P", "720P", "1080P" };
        }

        public void LoadConfig(AppConfig config, VideoCamera camera, Action<AppConfig> onClosing)
        {
            var infraCams = VideoDevice.FindAllDevices(x => x.IsHoverCam);
            cameraList.ItemsSource = new List<string>(infraCams.Select(x => x.DisplayName));

            // The current camera is preselected only when it is among the IsHoverCam devices.
            // Otherwise nothing is selected, and Save keeps the stored name.
            if (infraCams.Any(x => x.DisplayName == camera.Device.DisplayName))
            {
                cameraList.SelectedValue = camera.Device.DisplayName;
            }

            var userCams = VideoDevice.FindAllDevices();
            // Index 0 is the auto entry, which Save stores as a null name. Union also drops
            // repeated display names.
            cameraList2.ItemsSource = new List<string>(new string[] { "(Auto Select)" }.Union(userCams.Select(x => x.DisplayName)));

            if (config.AuxVideoDeviceName != null && userCams.Any(x => x.DisplayName == config.AuxVideoDeviceName))
            {
                cameraList2.SelectedValue = config.AuxVideoDeviceName;
            }
            else
            {
                cameraList2.SelectedIndex = 0;
            }
            resolutionList.ItemsSource = ResolutionMapping.Where(x => camera.Device.AvailableFormats.Any(y => y.Height == x.Value)).Select(x => x.Key);

            var micDevices = AudioDevice.FindAllDevices();
            micList.ItemsSource = new List<string>(micDevices.Select(x => x.Name));

            // A stored microphone that is no longer present falls back to the first one found.
            // With no microphones nothing is selected, and Save keeps the stored name.
            if (config.AudioDeviceName != null && micDevices.Any(x => x.Name == config.AudioDeviceName))
            {
                micList.SelectedValue = config.AudioDeviceName;
            }
            else if (micDevices.Length > 0)
            {
                micList.SelectedIndex = 0;
            }

            PopulateConfigData(config);

            this.DataContext = config;
            _onClosing = onClosing;
        }

        private void PopulateConfigData(AppConfig config)
        {
            wmvFormat.IsChecked = config.VideoFormat == 0;
            mp4Format.IsChecked = config.VideoFormat == 1;
            // Quality is stored so that higher is better: with five entries, 5 gives index 0
            // (Best) and 1 gives index 4 (Poor).
            videoQuality.SelectedIndex = videoQuality.Items.Count - config.VideoQuality;
            extensionList.SelectedValue = config.ImageFormat.ToUpper();
            rawScan.IsChecked = config.RawImageScan;
            archiveRoot.Text = ConfigManager.ArchiveRoot;
            allowZoom.IsChecked = config.EnableZoom;
            resolutionList.SelectedItem = ResolutionMapping.First(x => x.Value == config.Resolution).Key;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var config = this.DataContext as AppConfig;
            // Any state other than the WMV radio being checked saves MP4, value 1.
            config.VideoFormat = (wmvFormat.IsChecked ?? false) ? 0 : 1;
            // Inverse of the mapping in PopulateConfigData: index 0 saves 5 and index 4 saves 1.
            config.VideoQuality = videoQuality.Items.Count - videoQuality.SelectedIndex;
            config.ImageFormat = ((string)extensionList.SelectedValue).ToLower();
            // A folder left as it is keeps the stored choice (null means the default folder).
            config.CustomArchiveRoot = archiveRoot.Text != ConfigManager.ArchiveRoot ? archiveRoot.Text : config.CustomArchiveRoot;
            // A stored height the camera does not offer selects nothing, and is kept.
            if (resolutionList.SelectedItem != null)
            {
                config.Resolution = ResolutionMapping.First(y => y.Key == (string)resolutionList.SelectedItem).Value;
            }
            config.RawImageScan = rawScan.IsChecked ?? false;
            config.EnableZoom = allowZoom.IsChecked.Value;
            if (cameraList.SelectedValue != null)
            {
                config.VideoDeviceName = (cameraList.SelectedValue as string);
            }
            // Index 0 is the auto entry, saved as null; it replaces any earlier name.
            config.AuxVideoDeviceName = (cameraList2.SelectedIndex == 0 ? null : (cameraList2.SelectedValue as string));
            if (micList.SelectedValue != null)
            {
                config.AudioDeviceName = (micList.SelectedValue as string);
            }
            // The callback receives the same object that was bound, now updated in place.
            _onClosing.Invoke(this.DataContext as AppConfig);
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // The defaults keep the current config file path. They only show in the controls, and
            // nothing reaches the callback until Save.
            var currentConfigFile = ((AppConfig)this.DataContext).ConfigFile;

            AppConfig config = AppConfig.Default(currentConfigFile);
            PopulateConfigData(config);
            this.DataContext = config;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.InitialDirectory = archiveRoot.Text;
            dialog.IsFolderPicker = true;

            // The picked folder only changes the text box; it reaches the config when Save
            // compares it with the current root.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                archiveRoot.Text = dialog.FileName;
            }
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {         
            // Passes null where Save passes the config, so the callback can tell a cancel from a
            // save.
            _onClosing.Invoke(null);
        }
    }
}
