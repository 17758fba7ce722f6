// Stands in for the camera/HID device library (HidManager and the HID controller): the controller
// opens at once, reports a button interface, keeps the settings it is sent and raises no button
// events by itself.
using System;
using System.Threading.Tasks;
using HidManager;

namespace HidManager
{
    public enum HidAutoFocusMode { Auto, Manaul }

    public enum HidAutoExposureMode { Auto, Manaul }

    public enum HidAutoWhiteBalanceMode { Auto, Manaul }

    public enum HidButtonBit { ZoomIn = 1, ZoomOut = 2, Snapshot = 4 }

    public enum HidInterfaceType { Button }
}

namespace VideoCapture
{
    /// <summary>
    /// Camera settings sent over HID; public get/set so it can be XML-serialized.
    /// </summary>
    public class HidConfig
    {
        public static VideoPropertyValue BrightnessRange { get; } = new VideoPropertyValue(0, 255, 1, 128, null);
        public static VideoPropertyValue ContrastRange { get; } = new VideoPropertyValue(0, 255, 1, 128, null);
        public static VideoPropertyValue SaturationRange { get; } = new VideoPropertyValue(0, 255, 1, 128, null);
        public static VideoPropertyValue FocusRange { get; } = new VideoPropertyValue(0, 1023, 1, 512, true);
        public static VideoPropertyValue ExposureRange { get; } = new VideoPropertyValue(1, 1000, 1, 100, true);
        public static VideoPropertyValue WhiteBalanceRange { get; } = new VideoPropertyValue(2800, 6500, 10, 4600, true);

        public int Brightness { get; set; }
        public int Contrast { get; set; }
        public int Saturation { get; set; }
        public HidAutoFocusMode FocusMode { get; set; }
        public int FocusValue { get; set; }
        public HidAutoExposureMode ExposureMode { get; set; }
        public int ExposureValue { get; set; }
        public HidAutoWhiteBalanceMode WhiteBalanceMode { get; set; }
        public int WhiteBalanceValue { get; set; }

        public static HidConfig Default()
        {
            return new HidConfig
            {
                Brightness = BrightnessRange.DefaultValue,
                Contrast = ContrastRange.DefaultValue,
                Saturation = SaturationRange.DefaultValue,
                FocusMode = HidAutoFocusMode.Auto,
                FocusValue = FocusRange.DefaultValue,
                ExposureMode = HidAutoExposureMode.Auto,
                ExposureValue = ExposureRange.DefaultValue,
                WhiteBalanceMode = HidAutoWhiteBalanceMode.Auto,
                WhiteBalanceValue = WhiteBalanceRange.DefaultValue,
            };
        }

        public HidConfig Clone()
        {
            return (HidConfig)MemberwiseClone();
        }
    }

    public class HidController
    {
        // What the device has been sent so far.
        private HidConfig _config = HidConfig.Default();

        public HidInterfaceType InterfaceType { get { return HidInterfaceType.Button; } }

        // Opens at once; no buttons are pressed here, so onButton is never called.
        public Task OpenAsync(int vid, int pid, Action<HidButtonBit> onButton)
        {
            return Task.CompletedTask;
        }

        public void Close()
        {
        }

        public void SetBrightness(int value)
        {
            _config.Brightness = value;
        }

        public void SetContrast(int value)
        {
            _config.Contrast = value;
        }

        public void SetSaturation(int value)
        {
            _config.Saturation = value;
        }

        public void SetFocus(HidAutoFocusMode mode, int value)
        {
            _config.FocusMode = mode;
            _config.FocusValue = value;
        }

        public void SetExposure(HidAutoExposureMode mode, int value)
        {
            _config.ExposureMode = mode;
            _config.ExposureValue = value;
        }

        public void SetWhiteBalance(HidAutoWhiteBalanceMode mode, int value)
        {
            _config.WhiteBalanceMode = mode;
            _config.WhiteBalanceValue = value;
        }

        public Task SetConfigAsync(HidConfig config)
        {
            _config = config.Clone();
            return Task.CompletedTask;
        }
    }
}
