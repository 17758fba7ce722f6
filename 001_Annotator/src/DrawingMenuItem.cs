/*
 * Builds menu entries that pick a canvas drawing mode, optionally with a DrawingConfig whose
 * colors and font are drawn into generated icons. The config-based constructor renders one icon in
 * white and one in the config's pen and fill colors, and redraws the colored one whenever the
 * config reports a property change. The icon-path constructor loads icons from a path instead and
 * leaves the config unset. In both cases the command passes the stored mode and config to
 * SetDrawingMode on the command's argument.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Common;

namespace Annotator
{
    /// <summary>
    /// Represents a drawing mode.
    /// </summary>
    public enum CanvasDrawingMode { None, Select, Freehand, Texting, Rectangle, Ellipse, Line, Arrow,EraseByPoint, EraseByObject, FilledRectangle, FilledEllipse };

    public class DrawingMenuItem : BaseMenuItem
    {
        /// <summary>
        /// Fixed at construction; it also selects which sample shape GenerateDrawingIcon draws.
        /// </summary>
        CanvasDrawingMode _drawingMode;
        public CanvasDrawingMode DrawingMode { get { return _drawingMode; } }
        /// <summary>
        /// Null when the icon-path constructor is used, so Config then returns null and
        /// SetDrawingMode receives null.
        /// </summary>
        DrawingConfig _config;
        public DrawingConfig Config { get { return _config; } }

        public DrawingMenuItem(CanvasDrawingMode mode, DrawingConfig config)
        {
            _drawingMode = mode;
            _config = config;
            // Any property change on the config, not only a color change, regenerates Icon2, while
            // Icon1 stays white. The config is dereferenced here, so a null config throws.
            _config.PropertyChanged += (s, e) => Icon2 = GenerateDrawingIcon(_config.PenColor, _config.FillColor);
            // Only modes with a case in GenerateDrawingIcon work with this constructor; None,
            // Select and both erase modes reach the default branch and throw
            // NotImplementedException.
            Icon1 = GenerateDrawingIcon(Colors.White, Colors.White);
            Icon2 = GenerateDrawingIcon(_config.PenColor,_config.FillColor);
            Icon4 = LoadIcon("More.png");
            Command = x => x.SetDrawingMode(_drawingMode,_config);
        }

        public DrawingMenuItem(CanvasDrawingMode mode,string iconPath,Action action=null)
        {
            _drawingMode = mode;
            // Nothing in this constructor hooks config changes, so these icons do not follow color
            // changes.
            LoadIcons(iconPath);
            // The optional extra action runs only after the mode has been set.
            Command = x => {
                x.SetDrawingMode(_drawingMode, _config);
                if (action != null)
                    action();
            };
        }

        /// <summary>
        /// Draws a small sample shape for the current mode and returns it as a bitmap. Outline
        /// shapes use penColor with thickness 2; the filled rectangle and ellipse use only
        /// fillColor and have no stroke.
        /// </summary>
        BitmapSource GenerateDrawingIcon(Color penColor,Color fillColor)
        {
            UIElement elment;
            switch(_drawingMode)
            {
                case CanvasDrawingMode.Freehand:
                    elment = new Path()
                    {
                        Stroke = new SolidColorBrush(penColor),
                        StrokeThickness = 2,
                        Data = Geometry.Parse("F1 M 2.00021,14.0013C 1.4412,14.0013 0.715219,13.7673 0.500213,13.2513C -0.0247339,11.9914 0.732925,10.4556 1.37521,9.25129C 2.85427,6.47805 4.63508,3.61971 7.25021,1.87629C 8.61248,0.96811 10.7833,-0.468969 12.0002,0.626286C 12.5411,1.11308 12.5002,2.02361 12.5002,2.75129C 12.5002,4.36933 11.9333,5.94228 11.5002,7.50129C 10.4597,11.247 8.76262,14.8143 8.00021,18.6263C 7.77583,19.7482 7.24886,20.8642 7.37521,22.0013C 7.39868,22.2124 7.3642,22.4631 7.50021,22.6263C 7.61019,22.7583 7.83355,22.793 8.00021,22.7513C 8.20233,22.7008 8.33355,22.5013 8.50021,22.3763C 8.66688,22.2513 8.84343,22.1385 9.00021,22.0013C 9.88824,21.2243 10.613,20.2771 11.3752,19.3763C 13.47,16.9006 15.5245,14.3461 18.0002,12.2513C 18.7065,11.6537 19.438,11.0693 20.2502,10.6263C 20.7597,10.3484 21.3246,9.81776 21.8752,10.0013C 22.6252,10.2513 22.7454,11.4699 22.6252,12.2513C 22.4685,13.2701 22.1511,14.2581 21.8752,15.2513C 21.499,16.6056 21.199,17.9848 21.0002,19.3763C 20.8558,20.3875 20.7884,21.7905 21.6252,22.3763C 22.9777,23.3231 24.934,22.0234 26.5002,21.5013"),
                    };
                    break;
                case CanvasDrawingMode.Rectangle:
                    elment = new Rectangle()
                    {
                        Width = 32,
                        Height = 24,
                        StrokeThickness = 2,
                        Stroke = new SolidColorBrush(penColor)
                    };
                    break;
                case CanvasDrawingMode.FilledRectangle:
                    elment = new Rectangle()
                    {
                        Width = 32,
                        Height = 24,
                        Fill= new SolidColorBrush(fillColor),
                    };
                    break;
                case CanvasDrawingMode.Ellipse:
                    elment = new Ellipse()
                    {
                        Width = 32,
                        Height = 24,
                        StrokeThickness = 2,
                        Stroke = new SolidColorBrush(penColor)
                    };
                    break;
                case CanvasDrawingMode.FilledEllipse:
                    elment = new Ellipse()
                    {
                        Width = 32,
                        Height = 24,
                        Fill= new SolidColorBrush(fillColor),
                    };
                    break;
                // Runs from (2,28) to (30,4), a diagonal rising from left to right.
                case CanvasDrawingMode.Line:
                    elment = new Line()
                    {
                        X1 = 2,
                        Y1 = 28,
                        X2 = 30,
                        Y2 = 4,
                        StrokeThickness = 2,
                        Stroke = new SolidColorBrush(penColor)
                    };
                    break;
                case CanvasDrawingMode.Arrow:
                    elment = new Path()
                    {
                        Data = ArrowShape.CreateArrowGeometry(new System.Windows.Point(2, 5), new System.Windows.Point(28, 24), 1),
                        StrokeThickness = 2,
                        Stroke = new SolidColorBrush(penColor)
                    };
                    break;
                // Reads the font name from _config, so this case needs a config; the sample text
                // uses the pen color at size 24.
                case CanvasDrawingMode.Texting:
                    elment = new TextBlock()
                    {
                        Text = "Aa",
                        Foreground=new SolidColorBrush(penColor),
                        FontFamily=new System.Windows.Media.FontFamily(_config.FontName),
                        FontSize=24,
                    };
                    break;
                default:
                    throw new NotImplementedException();
            }
            // The element is not in any visual tree; it is handed to
            // BitmapSourceHelper.LoadFromVisual and the result becomes the icon.
            return BitmapSourceHelper.LoadFromVisual(elment);
        }
    }

}
