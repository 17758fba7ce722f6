/*
 * Menu item view models for the annotation wheel. The base class holds a parent link, an action
 * that receives the wheel, four icon slots, an opacity mask and four state flags, and routes every
 * setter through SetField with the property's name. The command item fills only the first two
 * icons, either by loading them from files or from bitmaps handed in.
 */
using Common;
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Annotator
{
    public abstract class BaseMenuItem : ViewModelBase
    {
        private BitmapSource _icon1;
        private BitmapSource _icon2;
        private BitmapSource _icon3;
        private BitmapSource _icon4;
        private ImageBrush _opacityMask;
        private bool _isEnabled = true;
        private bool _isMouseOver;
        private bool _isSelected;
        private bool _isPressed;

        public BaseMenuItem Parent { get; set; }

        public Action<AnnotationWheel> Command { get; set; }

        public BitmapSource Icon1 { get { return _icon1; } set { SetField(ref _icon1, value, "Icon1"); } }

        public BitmapSource Icon2 { get { return _icon2; } set { SetField(ref _icon2, value, "Icon2"); } }

        public BitmapSource Icon3 { get { return _icon3; } set { SetField(ref _icon3, value, "Icon3"); } }

        public BitmapSource Icon4 { get { return _icon4; } set { SetField(ref _icon4, value, "Icon4"); } }

        public ImageBrush OpacityMask { get { return _opacityMask; } set { SetField(ref _opacityMask, value, "OpacityMask"); } }

        public bool IsEnabled { get { return _isEnabled; } set { SetField(ref _isEnabled, value, "IsEnabled"); } }

        public bool IsMouseOver { get { return _isMouseOver; } set { SetField(ref _isMouseOver, value, "IsMouseOver"); } }

        public bool IsSelected { get { return _isSelected; } set { SetField(ref _isSelected, value, "IsSelected"); } }

        public bool IsPressed { get { return _isPressed; } set { SetField(ref _isPressed, value, "IsPressed"); } }

        /// <summary>
        /// Loads a pair of icons from one name. Icon1 gets the variant with "_W" added before the
        /// extension, and Icon2 gets the name as given. For example, "pen.png" gives Icon1 from
        /// "Icons/pen_W.png" and Icon2 from "Icons/pen.png".
        /// </summary>
        protected void LoadIcons(string iconPath)
        {
            Icon1 = LoadIcon(Path.Combine(Path.GetDirectoryName(iconPath), Path.GetFileNameWithoutExtension(iconPath) + "_W" + Path.GetExtension(iconPath)));
            Icon2 = LoadIcon(iconPath);
        }

        /// <summary>
        /// Builds the image from a URI relative to the application, under the "Icons/" folder. The
        /// file is not checked for existence here.
        /// </summary>
        protected BitmapSource LoadIcon(string iconName)
        {
            return new BitmapImage(new Uri("Icons/" + iconName, UriKind.Relative));
        }
    }

    public class CommandMenuItem : BaseMenuItem
    {
        public CommandMenuItem(string iconPath)
        {
            LoadIcons(iconPath);
        }

        /// <summary>
        /// Uses the two bitmaps as they are, for callers that already hold loaded images.
        /// </summary>
        public CommandMenuItem(BitmapSource icon1, BitmapSource icon2)
        {
            Icon1 = icon1;
            Icon2 = icon2;
        }
    }
}
