/*
 * Holds the pen, fill and text settings the canvas reads when it builds cursors, shapes and text,
 * with each setter going through ViewModelBase's SetField. Defaults are pen thickness 2 and Arial
 * at size 12.
 */
using System.Windows.Media;
using Common;

namespace Annotator
{
    [System.Serializable]
    public class DrawingConfig : ViewModelBase
    {
        // Pen
        private double _penThickness = 2;
        public double PenThickness
        {
            get { return _penThickness; }
            set { SetField(ref _penThickness, value); }
        }
        private Color _penColor;
        public Color PenColor
        {
            get { return _penColor; }
            set { SetField(ref _penColor, value); }
        }

        // Fill
        private Color _fillColor;
        /// <summary>
        /// Read only by the filled rectangle and filled ellipse modes.
        /// </summary>
        public Color FillColor
        {
            get { return _fillColor; }
            set { SetField(ref _fillColor, value); }
        }

        // Text
        private string _fontName = "Arial";
        public string FontName
        {
            get { return _fontName; }
            set { SetField(ref _fontName, value); }
        }

        private double _fontSize = 12;
        public double FontSize
        {
            get { return _fontSize; }
            set { SetField(ref _fontSize, value); }
        }
    }
}
