using System;
using System.Windows.Media;
using System.Xml.Serialization;
using Common;

namespace TouchFusion.WritingPad
{
    public enum DrawingMode
    {
        Pointer,
        Pen,
        Rectangle,
        Ellipse,
        Text
    }

    /// <summary>
    /// What input does on a page: the mode, and the config to draw with (null takes the
    /// controller's selected pen, shape or text config for the mode).
    /// </summary>
    public class DrawingModeContext
    {
        public DrawingModeContext(DrawingMode drawingMode, DrawingConfig config)
        {
            DrawingMode = drawingMode;
            Config = config;
        }

        public DrawingMode DrawingMode { get; }
        public DrawingConfig Config { get; }
    }

    /// <summary>
    /// Pen, shape and text settings of the pad. Its own XML type name keeps it apart from
    /// Annotator.DrawingConfig when both are in one settings file.
    /// </summary>
    [XmlType("WritingPadConfig")]
    [XmlInclude(typeof(PenConfig))]
    [XmlInclude(typeof(AutoShapeConfig))]
    [XmlInclude(typeof(TextInputConfig))]
    public class DrawingConfig : ViewModelBase
    {
        private Color _penColor = Colors.Red;
        private double _penThickness = 3;
        private bool _isFill;
        private double _fontSize = 36;
        private string _fontName = "Arial";

        public DrawingConfig()
            : this(DrawingMode.Pointer)
        {
        }

        protected DrawingConfig(DrawingMode drawingMode)
        {
            DrawingMode = drawingMode;
        }

        /// <summary>
        /// The pad's presets, pen, shape and text in that order; a new set on every read.
        /// </summary>
        public static DrawingConfig[] DefaultConfigs
        {
            get
            {
                return new DrawingConfig[]
                {
                    new PenConfig { PenThickness = 3, PenColor = Colors.Red },
                    new AutoShapeConfig { PenThickness = 3, PenColor = Colors.Orange },
                    new TextInputConfig { FontSize = 36, FontName = "Arial", PenColor = Colors.LimeGreen }
                };
            }
        }

        public Color PenColor
        {
            get { return _penColor; }
            set { SetField(ref _penColor, value); }
        }

        public double PenThickness
        {
            get { return _penThickness; }
            set { SetField(ref _penThickness, value); }
        }

        public bool IsFill
        {
            get { return _isFill; }
            set { SetField(ref _isFill, value); }
        }

        public double FontSize
        {
            get { return _fontSize; }
            set { SetField(ref _fontSize, value); }
        }

        public string FontName
        {
            get { return _fontName; }
            set { SetField(ref _fontName, value); }
        }

        /// <summary>
        /// Set by the controller from the drawing context (a shape config is Rectangle or
        /// Ellipse); not stored (XmlSerializer refuses a property without a public setter).
        /// </summary>
        [XmlIgnore]
        public DrawingMode DrawingMode { get; internal set; }

        /// <summary>
        /// A new instance of the same type, without the original's change listeners.
        /// </summary>
        public DrawingConfig Clone()
        {
            DrawingConfig config = (DrawingConfig)Activator.CreateInstance(GetType());
            config.PenColor = PenColor;
            config.PenThickness = PenThickness;
            config.IsFill = IsFill;
            config.FontSize = FontSize;
            config.FontName = FontName;
            config.DrawingMode = DrawingMode;
            return config;
        }
    }

    public class PenConfig : DrawingConfig
    {
        public PenConfig()
            : base(DrawingMode.Pen)
        {
        }
    }

    public class AutoShapeConfig : DrawingConfig
    {
        public AutoShapeConfig()
            : base(DrawingMode.Rectangle)
        {
        }
    }

    public class TextInputConfig : DrawingConfig
    {
        public TextInputConfig()
            : base(DrawingMode.Text)
        {
        }
    }
}
