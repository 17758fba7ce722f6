/*
 * Internal enum giving each UVC button its own single-bit value, with Unknown left at zero.
 */
using System.Windows.Controls;
using System.Windows.Threading;

namespace VisualPresenter {
    enum UVCButton
    {
        Unknown,

        ZoomIn = 2,

        ZoomOut = 4,

        Snapshot = 0x1,

        AutoFocus = 0x10,

        AutoFocusLock = 0x08,
    }
}
