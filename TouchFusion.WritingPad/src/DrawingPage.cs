/*
 * Turns mouse input on an InkCanvas into page content and keeps the canvas in step with a drawing
 * config. Setting Config subscribes to the config's changes and applies them; only Pen mode
 * switches the canvas to ink. In Rectangle or Ellipse mode a press starts a shape, moves resize it
 * through Place, and the release ends the drag. In Text mode a press drops an empty text box and
 * focuses it. Copy rebuilds content on a fresh page, and Dispose empties the page and drops its
 * config.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace TouchFusion.WritingPad
{
    /// <summary>
    /// A page of the pad. RootCanvas holds the ink strokes and, as children, the shapes, text
    /// boxes, pictures and canvases placed on the page; the drawing config decides what input does.
    /// </summary>
    public class DrawingPage
    {
        /// <summary>
        /// Only the Config setter assigns this field, so each assignment keeps the PropertyChanged
        /// subscription paired with it.
        /// </summary>
        private DrawingConfig _config;
        /// <summary>
        /// The shape being dragged out. It is set on a press in a shape mode and cleared on
        /// release; while it is non-null, a drag is under way.
        /// </summary>
        private Shape _shape;
        private Point _shapeStart;

        public DrawingPage()
        {
            RootCanvas = new InkCanvas { Background = Brushes.White, ClipToBounds = true };
            RootCanvas.MouseLeftButtonDown += RootCanvas_MouseLeftButtonDown;
            RootCanvas.MouseMove += RootCanvas_MouseMove;
            RootCanvas.MouseLeftButtonUp += RootCanvas_MouseLeftButtonUp;
        }

        public InkCanvas RootCanvas { get; }

        internal DrawingConfig Config
        {
            set
            {
                // Unhooks the previous config so it no longer drives this page; Dispose relies on
                // this when it sets null.
                if (_config != null)
                    _config.PropertyChanged -= Config_PropertyChanged;
                _config = value;
                if (_config != null)
                    _config.PropertyChanged += Config_PropertyChanged;
                // This runs even when the same config is set again. The controller depends on that
                // after changing only DrawingMode, which raises no change event.
                ApplyConfig();
            }
        }

        /// <summary>
        /// True when the page holds no strokes and nothing but canvases.
        /// </summary>
        internal bool IsEmpty
        {
            // With no children, All is true, so a page that holds only a canvas such as a live
            // video still counts as empty.
            get { return RootCanvas.Strokes.Count == 0 && RootCanvas.Children.OfType<UIElement>().All(x => x is DrawingCanvas); }
        }

        /// <summary>
        /// Copies strokes, shapes, text and pictures; canvases (such as a live video) stay behind.
        /// </summary>
        public static DrawingPage[] CopyPages(IEnumerable<DrawingPage> pages)
        {
            return pages.Select(x => x.Copy()).ToArray();
        }

        internal void AddImage(BitmapSource image, Point position, Size size)
        {
            Place(new ImageElement(image), new Rect(position, size));
        }

        internal void Dispose()
        {
            // ToList takes a snapshot first, because each canvas's Dispose removes it from
            // Children, which would change the collection during the loop.
            foreach (DrawingCanvas canvas in RootCanvas.Children.OfType<DrawingCanvas>().ToList())
            {
                canvas.Dispose();
            }

            RootCanvas.Children.Clear();
            RootCanvas.Strokes.Clear();
            Config = null;
        }

        private DrawingPage Copy()
        {
            DrawingPage page = new DrawingPage();
            page.RootCanvas.Width = RootCanvas.Width;
            page.RootCanvas.Height = RootCanvas.Height;
            page.RootCanvas.Background = RootCanvas.Background;
            // Cloned, so strokes added to either page do not show on the other.
            page.RootCanvas.Strokes = RootCanvas.Strokes.Clone();
            foreach (FrameworkElement element in RootCanvas.Children.OfType<FrameworkElement>())
            {
                FrameworkElement copy = null;
                if (element is Shape shape)
                {
                    // Any shape that is not an ellipse is rebuilt as a rectangle. Both shapes use
                    // the same brush objects.
                    Shape newShape = shape is Ellipse ? (Shape)new Ellipse() : new Rectangle();
                    newShape.Stroke = shape.Stroke;
                    newShape.StrokeThickness = shape.StrokeThickness;
                    newShape.Fill = shape.Fill;
                    copy = newShape;
                }
                else if (element is TextBox text)
                {
                    // Built through the new page, so if the copy is emptied it is removed from the
                    // new page's canvas, not from this one.
                    copy = page.NewTextBox(text.FontSize, text.FontFamily, text.Foreground, text.Text);
                }
                else if (element is ImageElement image)
                {
                    copy = new ImageElement((BitmapSource)image.Source);
                }

                if (copy != null)
                {
                    page.Place(copy, new Rect(InkCanvas.GetLeft(element), InkCanvas.GetTop(element), element.Width, element.Height));
                }
            }

            return page;
        }

        private void ApplyConfig()
        {
            // Only Pen mode collects strokes. Every other mode, and a null config, sets
            // EditingMode to None, so a press draws no ink.
            RootCanvas.EditingMode = _config != null && _config.DrawingMode == DrawingMode.Pen ? InkCanvasEditingMode.Ink : InkCanvasEditingMode.None;
            if (_config != null)
            {
                // With no config, the last drawing attributes stay in place. Width and Height both
                // take PenThickness, so a thickness of 5 gives a round 5×5 tip.
                RootCanvas.DefaultDrawingAttributes = new DrawingAttributes
                {
                    Color = _config.PenColor,
                    Width = _config.PenThickness,
                    Height = _config.PenThickness,
                    FitToCurve = true
                };
            }
        }

        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ApplyConfig();
        }

        /// <summary>
        /// Adds the element to the page at the rectangle, or moves it there if already added.
        /// NaN sizes (a text box) stay automatic.
        /// </summary>
        private void Place(FrameworkElement element, Rect rect)
        {
            InkCanvas.SetLeft(element, rect.X);
            InkCanvas.SetTop(element, rect.Y);
            // Text boxes keep automatic sizing so they grow with the typed text instead of staying
            // at the zero size they are placed with.
            if (!(element is TextBox))
            {
                element.Width = rect.Width;
                element.Height = rect.Height;
            }

            // During a drag the shape is already a child, so only its position and size change.
            if (element.Parent == null)
                RootCanvas.Children.Add(element);
        }

        /// <summary>
        /// A borderless text box in the given font; left empty, it is removed once it loses focus.
        /// </summary>
        private TextBox NewTextBox(double fontSize, FontFamily fontFamily, Brush foreground, string text)
        {
            TextBox textBox = new TextBox
            {
                Text = text,
                FontSize = fontSize,
                FontFamily = fontFamily,
                Foreground = foreground,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                AcceptsReturn = true,
                MinWidth = 20
            };
            textBox.LostKeyboardFocus += (s, e) =>
            {
                if (textBox.Text.Length == 0)
                    RootCanvas.Children.Remove(textBox);
            };
            return textBox;
        }

        private void RootCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_config == null)
                return;

            Point position = e.GetPosition(RootCanvas);
            Brush brush = new SolidColorBrush(_config.PenColor);
            // Pointer and Pen fall through with nothing done; in Pen mode the InkCanvas draws the
            // ink itself.
            switch (_config.DrawingMode)
            {
                case DrawingMode.Rectangle:
                case DrawingMode.Ellipse:
                    _shape = _config.DrawingMode == DrawingMode.Ellipse ? (Shape)new Ellipse() : new Rectangle();
                    _shape.Stroke = brush;
                    _shape.StrokeThickness = _config.PenThickness;
                    // One brush serves both outline and fill, so a filled shape is a solid block
                    // of the pen colour.
                    _shape.Fill = _config.IsFill ? brush : null;
                    _shapeStart = position;
                    // The shape starts as a zero-size rectangle at the press point and grows as
                    // the pointer moves.
                    Place(_shape, new Rect(position, position));
                    // Mouse capture keeps moves and the release coming to the canvas when the
                    // pointer leaves it during a drag.
                    RootCanvas.CaptureMouse();
                    e.Handled = true;
                    break;
                case DrawingMode.Text:
                    TextBox textBox = NewTextBox(_config.FontSize, new FontFamily(_config.FontName), brush, string.Empty);
                    Place(textBox, new Rect(position, position));
                    // Focused once it is laid out, so typing goes straight into it.
                    RootCanvas.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Action(() => textBox.Focus()));
                    e.Handled = true;
                    break;
            }
        }

        private void RootCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // A Rect built from two points spans them in any direction. A start of (100,50) and a
            // pointer at (40,80) give X 40, Y 50, width 60, height 30.
            if (_shape != null)
                Place(_shape, new Rect(_shapeStart, e.GetPosition(RootCanvas)));
        }

        private void RootCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_shape == null)
                return;

            // Capture is released before the size test, so it ends whatever happens to the shape.
            RootCanvas.ReleaseMouseCapture();
            // A click without a drag leaves no shape behind.
            if (_shape.Width < 2 && _shape.Height < 2)
                RootCanvas.Children.Remove(_shape);
            _shape = null;
        }
    }

    /// <summary>
    /// A picture placed on a page.
    /// </summary>
    public class ImageElement : Image
    {
        public ImageElement(BitmapSource source)
        {
            Source = source;
            // Fill stretches the picture to the rectangle it is placed in, so its aspect ratio
            // follows that rectangle's size.
            Stretch = Stretch.Fill;
        }

        /// <summary>
        /// The picture's own size, shrunk to fit 640×480 with its aspect kept.
        /// </summary>
        public static Size DefaultImageSize(BitmapSource image)
        {
            // For 1280×960 this gives min(1, 0.5, 0.5) = 0.5, so the size becomes 640×480. For
            // 320×240 both ratios are 2, so the scale stays 1 and the size is unchanged.
            double scale = System.Math.Min(1, System.Math.Min(640 / image.Width, 480 / image.Height));
            return new Size(image.Width * scale, image.Height * scale);
        }
    }
}
