/*
 * Internal enum of four scan targets, valued zero through three in declaration order.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace VisualPresenter
{
    enum ScanTarget
    {
        File,

        Clipboard,

        OCR,

        QRScan,
    }
}
