/*
 * A WPF control for editing an AppConfig. LoadConfig has to run first: it lists video and audio
 * devices on a worker thread, fills the pickers, copies config values into the controls, makes the
 * config the DataContext and keeps the closing callback. Saving writes the control values back
 * into that same DataContext object and hands it to the callback, while cancelling hands over
 * null. Reset swaps the DataContext for the object returned by Reset and refills the controls.
 */
using AForge.Imaging;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using VisualPresenter.Properties;
using VideoCapture;

namespace VisualPresenter
{
    /// <summary>
    /// Settings.xaml 的交互逻辑
    /// </summary>
    public partial class Settings : UserControl
    {
        /// <summary>
        /// Assigned at the end of LoadConfig; called with the edited config on save or with null on
        /// cancel.
        /// </summary>
        private Action<AppConfig> _onClosing;

        /// <summary>
        /// Display labels mapped to frame heights. The lists show the label, and the config stores
        /// the height. Every height is distinct, so a lookup by value finds exactly one label.
        /// </summary>
        private Dictionary<string, int> ResolutionMapping = new Dictionary<string, int>() {
            { "4K UHD", 2160 }, { "4K- UHD", 1944 }, { "1080P HD", 1080 }, { "720P HD", 720 },
            { "1600x1200 UXGA", 1200 }, { "1024x768 XGA", 768 }, { "800x600 SVGA", 600 }, { "640x480 VGA", 480 },
        };

        public Settings() {
            InitializeComponent();
            // 摄像头设置
            videoQuality.ItemsSource = new string[] { VisualPresenter.Properties.Resources.Setting_Best, VisualPresenter.Properties.Resources.Setting_High, VisualPresenter.Properties.Resources.Setting_Medium, VisualPresenter.Properties.Resources.Setting_Low, VisualPresenter.Properties.Resources.Setting_Poor };
            // Labels are upper case: PopulateConfigData upper-cases the stored format to match
            // them, and SaveButton_Click lower-cases it again.
            extensionList.ItemsSource = new string[] { "JPG", "PNG", "TIF", "BMP", "GIF", "PDF" };
            flickerRemoval.ItemsSource = new string[] { "Disabled", "50 Hz", "60 Hz" };
            recordResolutions.ItemsSource = new string[] { "Auto", "360P", "720P", "1080P" };
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first await. The lists are filled
        /// only after device discovery finishes, back on the UI thread.
        /// </summary>
        public async void LoadConfig(AppConfig config, VideoCamera camera, Action<AppConfig> onClosing)
        {
            var videoDevices = new List<VideoDevice>();
            var audioDevices = new List<AudioDevice>();
            await Task.Run(() =>
            {
                videoDevices.AddRange(VideoDevice.FindAllDevices(null));
                audioDevices.AddRange(AudioDevice.FindAllDevices());
            });
            // Only devices passing MainWindow.DeviceFilter are offered. The current camera is
            // preselected only when its display name is among them.
            var cameras = videoDevices.Where(MainWindow.DeviceFilter);
            cameraList.ItemsSource = new List<string>(cameras.Select(x => x.DisplayName));
            if (cameras.Any(x => x.DisplayName == camera.Device.DisplayName))
            {
                cameraList.SelectedValue = camera.Device.DisplayName;
            }
            // Index 0 is the "(Auto Select)" entry, followed by every device name unfiltered.
            // Union also drops repeated names.
            cameraList2.ItemsSource = new List<string>(new string[] { "(Auto Select)" }.Union(videoDevices.Select(x => x.DisplayName)));
            if (config.AuxVideoDeviceName != null && videoDevices.Any(x => x.DisplayName == config.AuxVideoDeviceName))
            {
                cameraList2.SelectedValue = config.AuxVideoDeviceName;
            }
            else
            {
                cameraList2.SelectedIndex = 0;
            }
            // Keeps only labels whose height the current camera offers. A camera with 1080 and 720
            // formats yields "1080P HD" and "720P HD".
            resolutionList.ItemsSource = ResolutionMapping.Where(x => camera.Device.AvailableFormats.Any(y => y.Height == x.Value)).Select(x => x.Key);
            micList.ItemsSource = new List<string>(audioDevices.Select(x => x.Name));
            // Uses the stored microphone if present, otherwise the first device, otherwise leaves
            // nothing selected.
            if (config.AudioDeviceName != null && audioDevices.Any(x => x.Name == config.AudioDeviceName))
            {
                micList.SelectedValue = config.AudioDeviceName;
            }
            else if (audioDevices.Any())
            {
                micList.SelectedIndex = 0;
            }
            if (camera.Device.Name.Contains("Pilot"))
            {
                compatibilityMode.IsEnabled = false;
            }
            // Controls are filled before the DataContext and callback are set.
            PopulateConfigData(config);
            DataContext = config;
            _onClosing = onClosing;
        }

        private void PopulateConfigData(AppConfig config)
        {
            // 录制设置
            wmvFormat.IsChecked = (config.VideoFormat == 0);
            mp4Format.IsChecked = (config.VideoFormat == 1);
            // Quality is stored inverted: with five entries, index 0 (Best) becomes 5 and index 4
            // (Poor) becomes 1.
            videoQuality.SelectedIndex = videoQuality.Items.Count - config.VideoQuality;
            // 截图设置
            extensionList.SelectedValue = config.ImageFormat.ToUpper();
            archiveRoot.Text = ConfigManager.ArchiveRoot;
            // 常规设置
            pilotMode.IsChecked = config.PilotMode;
            compatibilityMode.IsChecked = config.WideCompatibilityMode;
            allowZoom.IsChecked = !config.DisableZoom;
            showNavigator.IsChecked = !config.DisableNavigator;
            // First throws if config.Resolution matches no height in the mapping.
            resolutionList.SelectedItem = ResolutionMapping.First(x => x.Value == config.Resolution).Key;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // 摄像头设置
            var config = DataContext as AppConfig;
            // 录制设置
            config.VideoFormat = (wmvFormat.IsChecked == true) ? 0 : 1;
            // Inverse of the mapping in PopulateConfigData: index 1 with five items stores 4.
            config.VideoQuality = videoQuality.Items.Count - videoQuality.SelectedIndex;
            // 截图设置
            config.ImageFormat = ((string)extensionList.SelectedValue).ToLower();
            // A path equal to the current archive root keeps the stored choice.
            config.CustomArchiveRoot = (archiveRoot.Text != ConfigManager.ArchiveRoot) ? archiveRoot.Text : config.CustomArchiveRoot;

            // With no selection, SelectedItem is null, matches no key, and First throws.
            config.Resolution = ResolutionMapping.First(y => y.Key == (string)resolutionList.SelectedItem).Value;
            config.PilotMode = pilotMode.IsChecked.Value;
            config.WideCompatibilityMode = compatibilityMode.IsChecked.Value;
            config.DisableZoom = !allowZoom.IsChecked.Value;
            config.DisableNavigator = !showNavigator.IsChecked.Value;
            // Camera and microphone names are overwritten only when something is selected;
            // otherwise the previous names stay.
            if (cameraList.SelectedValue != null)
            {
                config.VideoDeviceName = cameraList.SelectedValue as string;
            }
            // Index 0 is "(Auto Select)", stored as null.
            config.AuxVideoDeviceName = cameraList2.SelectedIndex == 0 ? null : cameraList2.SelectedValue as string;
            if (micList.SelectedValue != null)
            {
                config.AudioDeviceName = micList.SelectedValue as string;
            }
            // The callback receives the same object that was edited in place above.
            _onClosing(DataContext as AppConfig);
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // The object returned by Reset becomes the DataContext, so a later save edits that
            // object.
            var config = (DataContext as AppConfig).Reset();
            PopulateConfigData(config);
            DataContext = config;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog()
            {
                InitialDirectory = archiveRoot.Text,
                IsFolderPicker = true,
            };
            // The text changes only on OK; on save it is compared with ConfigManager.ArchiveRoot.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                archiveRoot.Text = dialog.FileName;
            }
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Modal and owned by the window hosting this control.
            var dlg = new AppUpdateDlg {
                Owner = Window.GetWindow(this),
            };
            dlg.ShowDialog();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _onClosing(null);
        }
    }
}
