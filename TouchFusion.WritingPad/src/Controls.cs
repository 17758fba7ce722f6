using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TouchFusion.WritingPad
{
    /// <summary>
    /// A button sized for a finger.
    /// </summary>
    public class TouchButton : Button
    {
        public TouchButton()
        {
            MinWidth = MinHeight = 40;
        }
    }

    /// <summary>
    /// A toggle button sized for a finger.
    /// </summary>
    public class TouchToggleButton : ToggleButton
    {
        public TouchToggleButton()
        {
            MinWidth = MinHeight = 40;
        }
    }

    /// <summary>
    /// A popup menu of which at most one is open: opening one closes the other.
    /// </summary>
    public class Submenu : Popup
    {
        private static Submenu _openSubmenu;

        public static void CloseAny()
        {
            if (_openSubmenu != null)
                _openSubmenu.IsOpen = false;
        }

        protected override void OnOpened(EventArgs e)
        {
            if (_openSubmenu != null && _openSubmenu != this)
                _openSubmenu.IsOpen = false;
            _openSubmenu = this;
            base.OnOpened(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_openSubmenu == this)
                _openSubmenu = null;
            base.OnClosed(e);
        }
    }

    /// <summary>
    /// A panel floating over the window, shown while IsOpen; its Child is the content.
    /// </summary>
    public class Floater : Popup
    {
    }
}
