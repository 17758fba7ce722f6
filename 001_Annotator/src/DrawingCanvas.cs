/*
 * Implements a WPF canvas on which the user draws, erases, selects, moves and types annotations
 * onto a DrawingPage, using mouse, touch and stylus input. Input handlers pick an ITool from
 * DrawingMode when a press starts (a mouse press at once, a touch only after it moves), feed it
 * positions while the pointer moves, and on release drop empty results and record the tool's undo
 * entry. The canvas holds the current page, the mouse tool, the per-touch tools and the selection;
 * OnRender paints the page's elements and then the selection decoration. Changing mode, config or
 * page first closes the text box without keeping its text and clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Common;
using VideoCapture;

namespace Annotator
{
    /// <summary>
    /// Interaction logic for DrawingCanvas.xaml
    /// </summary>
    public partial class DrawingCanvas : Canvas, IDrawingCanvas
    {
        /// <summary>
        /// Changing the mode runs SetDrawingMode, which discards any open text box, clears the
        /// selection and builds the cursor for the new mode.
        /// </summary>
        public static readonly DependencyProperty DrawingModeProperty =
            DependencyProperty.Register("DrawingMode", typeof(CanvasDrawingMode), typeof(DrawingCanvas),
            new PropertyMetadata(CanvasDrawingMode.None, (d, e) => ((DrawingCanvas)d).SetDrawingMode((CanvasDrawingMode)e.NewValue)));

        /// <summary>
        /// Setting Config reruns SetDrawingMode for the current mode so the freehand cursor picks
        /// up the new pen size and colour; edits to properties of the same DrawingConfig object do
        /// not reach this callback.
        /// </summary>
        public static readonly DependencyProperty ConfigProperty =
            DependencyProperty.Register("Config", typeof(DrawingConfig), typeof(DrawingCanvas),
            new FrameworkPropertyMetadata((d, e) => ((DrawingCanvas)d).SetDrawingMode(((DrawingCanvas)d).DrawingMode)));

        /// <summary>
        /// When false, a second finger that lands before any touch has a tool stops all tracked
        /// touches from drawing; see OnGotTouchCapture.
        /// </summary>
        public static readonly DependencyProperty AllowMultiTouchProperty =
            DependencyProperty.Register("AllowMultiTouch", typeof(bool), typeof(DrawingCanvas),
            new PropertyMetadata(true));

        static DrawingCanvas()
        {
            // Makes WPF look up a default style keyed by DrawingCanvas instead of using the Canvas
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawingCanvas), new FrameworkPropertyMetadata(typeof(DrawingCanvas)));
        }

        public CanvasDrawingMode DrawingMode
        {
            get { return (CanvasDrawingMode)GetValue(DrawingModeProperty); }
            set { SetValue(DrawingModeProperty, value); }
        }

        public DrawingConfig Config
        {
            get { return (DrawingConfig)GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
        }

        public DrawingPage DrawingPage
        {
            set
            {
                // The open text is dropped and the selection cleared before the swap, so neither
                // refers to the previous page.
                this.CloseTextingBox(true);
                this.CancelSelection();
                _drawingPage = value;
                InvalidateVisual();
            }
            get { return _drawingPage; }
        }

        public bool AllowMultiTouch
        {
            get { return (bool)GetValue(AllowMultiTouchProperty); }
            set { SetValue(AllowMultiTouchProperty, value); }
        }

        /// <summary>
        /// Touch state keyed by TouchDevice.Id; an entry lives from touch capture until touch up.
        /// </summary>
        private readonly Dictionary<int, Touch> _multiTouch = new Dictionary<int, Touch>();
        private DrawingPage _drawingPage = new DrawingPage();
        /// <summary>
        /// Tool driven by the mouse between left button down and up; null whenever no mouse stroke
        /// is in progress.
        /// </summary>
        private ITool _currentTool;
        /// <summary>
        /// Set by SetSelection, which shows the delete button, and cleared by CancelSelection,
        /// which hides it again.
        /// </summary>
        private Selection _selection;

        public DrawingCanvas()
        {
            this.InitializeComponent();
        }

        // Actions
        public void EraseAll()
        {
            // Clear records one undo entry holding the old list, so Undo brings every element
            // back; nothing is recorded when the page is already empty.
            _drawingPage.Clear();
            InvalidateVisual();
        }

        public void EraseSelected()
        {
            if (_selection != null)
            {
                // The removal records an undo entry that restores the whole previous element list.
                _drawingPage.RemoveElements(_selection.Items);
                CancelSelection();
            }
        }

        public void Undo()
        {
            // The selection is cleared first because undo may remove the elements it points to.
            this.CancelSelection();
            _drawingPage.Undo();
            InvalidateVisual();
        }

        public void Redo()
        {
            this.CancelSelection();
            _drawingPage.Redo();
            InvalidateVisual();
        }

        /// <summary>
        /// Only the edit box is turned; CloseTextingBox reads this angle back when it makes the
        /// TextElement.
        /// </summary>
        public void RotateTextInput(double angle)
        {
            ((RotateTransform)this.editBoxLayout.RenderTransform).Angle = angle;
        }

        public void AddImage(BitmapSource source, Point location)
        {
            _drawingPage.AddElement(new ImageElement(source, location));
            this.InvalidateVisual();
        }

        public void AddVideo(string videoFile)
        {
            var player = new System.Windows.Media.MediaPlayer();
            // The element is added only once the media has opened, because NaturalVideoWidth and
            // NaturalVideoHeight are known only then; it sits at the canvas origin at the video's
            // natural size.
            player.MediaOpened += (s, e) =>
            {
                _drawingPage.AddElement(new VideoElement(player,
                    new Rect(new Point(), new Size(player.NaturalVideoWidth, player.NaturalVideoHeight))));
                this.InvalidateVisual();
            };
            // UriKind.Absolute makes a relative path throw UriFormatException here.
            player.Open(new Uri(videoFile, UriKind.Absolute));
        }

        public void PlaybackVideo()
        {
            foreach (var videoElement in _drawingPage.Elements.OfType<VideoElement>())
            {
                var player = videoElement.Player;
                // Each video is rewound to the start before playing, so a repeat call restarts
                // them all together.
                player.Position = TimeSpan.FromMilliseconds(0);
                player.Play();
            }
        }

        // Tools
        private void SetDrawingMode(CanvasDrawingMode mode)
        {
            // Discards the text box contents, ends any selection and rebuilds the cursor from the
            // DrawingMode property.
            CloseTextingBox(true);
            CancelSelection();
            SetCursor();
        }

        private void SetCursor()
        {
            switch (DrawingMode)
            {
                case CanvasDrawingMode.Freehand:
                    // Without a Config the previous cursor stays in place.
                    if (this.Config != null)
                    {
                        // The dot is at least 8 pixels wide so thin pens still give a visible
                        // cursor: thickness 3 gives 8, thickness 20 gives 20. Its hotspot is the
                        // centre, where the stroke lands.
                        var dot = new Ellipse()
                        {
                            Width = Math.Max(8, this.Config.PenThickness),
                            Height = Math.Max(8, this.Config.PenThickness),
                            Fill = new SolidColorBrush(this.Config.PenColor)
                        };
                        this.Cursor = CursorHelper.CreateCursor(dot, new Vector(dot.Width/2, dot.Height/2));
                    }
                    break;
                case CanvasDrawingMode.EraseByPoint:
                    var eraser1 = new Rectangle()
                    {
                        Width = EraseTool.EraserWidth, Height = EraseTool.EraserHeight, RadiusX = 7, RadiusY = 7,
                        Stroke = new SolidColorBrush(Colors.DimGray),
                        Fill = new SolidColorBrush(Colors.LightGray),
                        SnapsToDevicePixels = true,
                    };
                    this.Cursor = CursorHelper.CreateCursor(eraser1, new Vector(20, 27));
                    break;
                case CanvasDrawingMode.EraseByObject:
                    var logo1 = new Rectangle()
                    {
                        Width = EraseTool.EraserWidth, Height = EraseTool.EraserHeight, RadiusX = 7, RadiusY = 7,
                        Stroke = new SolidColorBrush(Colors.DimGray),
                        Fill = new SolidColorBrush(Colors.LightGray),
                        SnapsToDevicePixels = true,
                    };
                    // The circle laid over the eraser shape tells the object eraser cursor apart
                    // from the point eraser.
                    var logo2 = new Ellipse()
                    {
                        Width = 13, Height = 13,
                        Stroke = new SolidColorBrush(Colors.DimGray),
                    };
                    var eraser2 = new Grid();
                    eraser2.Children.Add(logo1);
                    eraser2.Children.Add(logo2);
                    this.Cursor = CursorHelper.CreateCursor(eraser2, new Vector(20, 27));
                    break;
                case CanvasDrawingMode.Texting:
                    var cursor = new Rectangle()
                    {
                        Width = 4, Height = 32,
                        Stroke = new SolidColorBrush(Colors.DarkGray),
                        Fill = new SolidColorBrush(Colors.LightGray),
                        SnapsToDevicePixels = true,
                    };
                    this.Cursor = CursorHelper.CreateCursor(cursor, new Vector(0, 0));
                    break;
                case CanvasDrawingMode.Rectangle:
                case CanvasDrawingMode.Ellipse:
                case CanvasDrawingMode.Line:
                case CanvasDrawingMode.Arrow:
                case CanvasDrawingMode.FilledRectangle:
                case CanvasDrawingMode.FilledEllipse:
                    this.Cursor = Cursors.Cross;
                    break;
                default:
                    this.Cursor = Cursors.Arrow;
                    break;
            }
        }

        // Draw Tools
        private IDrawingElement NewDrawingElement()
        {
            // Builds the element for the current shape mode from Config, which must be set or a
            // NullReferenceException follows; outlined shapes take a Pen, filled ones only a brush
            // of FillColor.
            IDrawingElement element;
            switch (DrawingMode)
            {
                case CanvasDrawingMode.Freehand:
                    element = new BezierStroke(new Pen
                    {
                        Thickness = Config.PenThickness,
                        Brush = new SolidColorBrush(Config.PenColor),
                        StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round,
                    });
                    break;
                case CanvasDrawingMode.Rectangle:
                    element = new RectangleShape(new Pen
                    {
                        Thickness = Config.PenThickness,
                        Brush = new SolidColorBrush(Config.PenColor),
                        StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round,
                    });
                    break;
                case CanvasDrawingMode.FilledRectangle:
                    element = new FilledRectangleShape(new SolidColorBrush(Config.FillColor));
                    break;
                case CanvasDrawingMode.Ellipse:
                    element = new EllipseShape(new Pen
                    {
                        Thickness = Config.PenThickness,
                        Brush = new SolidColorBrush(Config.PenColor),
                    });
                    break;
                case CanvasDrawingMode.FilledEllipse:
                    element = new FilledEllipseShape(new SolidColorBrush(Config.FillColor));
                    break;
                case CanvasDrawingMode.Line:
                    element = new LineShape(new Pen
                    {
                        Thickness = Config.PenThickness,
                        Brush = new SolidColorBrush(Config.PenColor),
                    });
                    break;
                case CanvasDrawingMode.Arrow:
                    element = new ArrowShape(new Pen
                    {
                        Thickness = Config.PenThickness,
                        Brush = new SolidColorBrush(Config.PenColor),
                        EndLineCap = PenLineCap.Round,
                    });
                    break;
                default:
                    // Only the shape modes reach this method, through SelectTool.
                    throw new NotImplementedException();
            }
            // The element joins the page and its undo list at once so it renders while being
            // drawn; if it ends up empty it is later taken out again with Cancel.
            return _drawingPage.AddElement(element);
        }

        // Tool Paradigm
        private ITool SelectTool(Point location)
        {
            // Shape modes create their element immediately; the erase tools work on the live
            // element list, not a copy.
            switch (DrawingMode)
            {
                case CanvasDrawingMode.Freehand:
                case CanvasDrawingMode.Rectangle:
                case CanvasDrawingMode.Ellipse:
                case CanvasDrawingMode.Line:
                case CanvasDrawingMode.Arrow:
                case CanvasDrawingMode.FilledRectangle:
                case CanvasDrawingMode.FilledEllipse:
                    return new DrawingTool(this.NewDrawingElement());
                case CanvasDrawingMode.EraseByPoint:
                    return new EraseTool(_drawingPage.Elements, true);
                case CanvasDrawingMode.EraseByObject:
                    return new EraseTool(_drawingPage.Elements, false);
                case CanvasDrawingMode.Select:
                    return HandleSelectTool(location);
                default:
                    throw new NotImplementedException();
            }
        }

        // Select Tools
        private IDrawingElement HitTest(Point location)
        {
            // The selection decoration is tested before the page, so a press inside an existing
            // selection moves the whole selection rather than the single element under it. The
            // cursor is set as a side effect, which gives hover feedback in select mode.
            var result = (_selection != null && _selection.Decorate.HitTest(location)) ? _selection.Decorate : _drawingPage.HitTest(location);
            this.Cursor = (result != null) ? Cursors.SizeAll : Cursors.Arrow;
            return result;
        }

        private ITool HandleSelectTool(Point location)
        {
            var element = this.HitTest(location);
            if (element != null)
            {
                Selection selection;
                // Pressing on the decoration reuses the selection and moves all its items;
                // pressing any other element replaces the selection with that one element.
                if (_selection != null && element == _selection.Decorate)
                    selection = _selection;
                else
                {
                    this.CancelSelection();
                    selection = new Selection { Items = new List<IDrawingElement> { element } };
                }
                return new MoveTool(_drawingPage.Elements, selection);
            }
            else
            {
                this.CancelSelection();
                // An empty spot starts a lasso, which hands its result to SetSelection.
                return new LassoTool(_drawingPage.Elements, this.SetSelection);
            }
        }

        private void SetSelection(Selection selection)
        {
            _selection = selection;
            // Keeps the delete button at the top-right corner of the region, overlapping it by 4
            // pixels: with Region right 200, top 100 and a 24-pixel-high button, it goes to left
            // 196, top 80.
            _selection.RegionChanged = () =>
            {
                Canvas.SetLeft(this.deleteButton, _selection.Region.Right - 4);
                Canvas.SetTop(this.deleteButton, _selection.Region.Top - this.deleteButton.RenderSize.Height + 4);
            };
            this.deleteButton.Visibility = System.Windows.Visibility.Visible;
            // Called once here to place the button; Selection.Offset calls it again as the
            // selection moves.
            _selection.RegionChanged();
            InvalidateVisual();
        }

        private void CancelSelection()
        {
            if (_selection != null)
            {
                _selection = null;
                this.deleteButton.Visibility = System.Windows.Visibility.Hidden;
                InvalidateVisual();
            }
        }

        // Text Input UI
        private void OpenTextingBox(Point location)
        {
            // The box takes its colour, caret, font and size from the same Config values
            // CloseTextingBox uses for the TextElement.
            this.editBox.Text = "";
            this.editBox.Foreground = new SolidColorBrush(Config.PenColor);
            this.editBox.CaretBrush = new SolidColorBrush(Config.PenColor);
            this.editBox.FontSize = Config.FontSize;
            this.editBox.FontFamily = new FontFamily(Config.FontName);
            Canvas.SetLeft(this.editBoxLayout, location.X);
            Canvas.SetTop(this.editBoxLayout, location.Y);
            this.editBoxLayout.Visibility = System.Windows.Visibility.Visible;
            this.editBox.Focus();
        }

        private void CloseTextingBox(bool cancel = false)
        {
            // Text is kept only when cancel is false and the box is non-empty; in every case the
            // box is hidden.
            if (this.editBoxLayout.Visibility == System.Windows.Visibility.Visible)
            {
                if (!cancel && !String.IsNullOrEmpty(this.editBox.Text))
                {
                    var element = new TextElement(this.editBox.Text,
                        Config.FontName, Config.FontSize, new SolidColorBrush(Config.PenColor),
                        new Point(Canvas.GetLeft(this.editBoxLayout) + 4, Canvas.GetTop(this.editBoxLayout) + 2),
                        ((RotateTransform)this.editBoxLayout.RenderTransform).Angle);
                    // The element's own IsEmpty check can still reject the text, and then nothing
                    // is added.
                    if (!element.IsEmpty())
                    {
                        _drawingPage.AddElement(element);
                        this.InvalidateVisual();
                    }
                }
                this.editBoxLayout.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            this.EraseSelected();
        }

        // Event Handlers
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Mouse events that WPF promotes from stylus or touch input carry a StylusDevice; they
            // are ignored so the touch and stylus handlers alone deal with that input.
            if (e.StylusDevice != null)
                return;

            var location = e.GetPosition(this);
            if (this.DrawingMode == CanvasDrawingMode.Texting)
            {
                // A click in text mode commits the box that is open, then opens a new one at the
                // click.
                this.CloseTextingBox();
                this.OpenTextingBox(location);
                e.Handled = true;
            }
            else if (DrawingMode != CanvasDrawingMode.None && this.CaptureMouse())
            {
                // Capturing the mouse keeps moves and the release coming to the canvas even
                // outside its bounds; if capture fails, no tool starts.
                _currentTool = this.SelectTool(location);
                _currentTool.BeginDrawing(location);
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_currentTool != null)
            {
                e.Handled = true;
                // ContinueDrawing reports whether anything changed, so the canvas repaints only
                // then.
                if (_currentTool.ContinueDrawing(e.GetPosition(this)))
                    InvalidateVisual();
            }
            else if (this.DrawingMode == CanvasDrawingMode.Select)
            {
                // With no stroke in progress, the hit test runs only for its cursor change.
                this.HitTest(e.GetPosition(this));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_currentTool != null)
            {
                this.ReleaseMouseCapture();
                var element = _currentTool.EndDrawing(e.GetPosition(this));
                // An empty element is removed along with the top undo entry, which for a fresh
                // shape is the one AddElement pushed; this has to happen before the tool's own
                // undo entry is added below.
                if (element != null && element.IsEmpty())
                    _drawingPage.Cancel(element);
                InvalidateVisual();
                e.Handled = true;
                if (_currentTool is UndoableTool)
                    _drawingPage.AddUndo(((UndoableTool)_currentTool).GetUndoAction());
                // Clearing the tool ends the stroke; later moves fall back to hover handling.
                _currentTool = null;
            }
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            if (DrawingMode != CanvasDrawingMode.None)
            {
                // Capture makes WPF raise OnGotTouchCapture, where the touch is registered.
                CaptureTouch(e.TouchDevice);
                e.Handled = true;
            }
        }

        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            // Touches in None and Texting modes are not tracked, so no tool is ever made for them.
            if (DrawingMode == CanvasDrawingMode.None || DrawingMode == CanvasDrawingMode.Texting)
                return;

            // Origin is where the touch began; the tool is made later from this point.
            _multiTouch.Add(e.TouchDevice.Id, new Touch { Timestamp = e.Timestamp, Origin = e.GetTouchPoint(this).Position });
            // With multi-touch off, a second touch arriving before any tool exists gives every
            // tracked touch a NullTool; OnTouchMove then never makes a real tool for them, so none
            // of those fingers draws.
            if (AllowMultiTouch || _multiTouch.Values.Any(x => x.Tool != null))
                e.Handled = true;
            else if (_multiTouch.Count > 1 && _multiTouch.Values.All(x => x.Tool == null))
                foreach (var touch in _multiTouch.Values)
                    touch.Tool = new NullTool();
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            if (_multiTouch.ContainsKey(e.TouchDevice.Id))
            {
                var location = e.GetTouchPoint(this).Position;
                var metadata = _multiTouch[e.TouchDevice.Id];
                // A touch must move more than 5 units from its origin before a tool is chosen:
                // from origin (10,10), a move to (13,14) is exactly 5 and starts nothing, while
                // (14,14) is about 5.66 and does.
                var currentTool = metadata.Tool;
                // With more than one touch only drawing tools are allowed, so no select tool is
                // made: making one would cancel the selection another finger is moving.
                if (currentTool == null && (location - metadata.Origin).Length > 5
                    && (_multiTouch.Count == 1 || DrawingMode != CanvasDrawingMode.Select))
                {
                    // Under multi-touch a tool that is not a DrawingTool is dropped, and a later
                    // move tries again.
                    var tool = this.SelectTool(metadata.Origin);

                    // allow if it is single touch or drawing tool.
                    if (_multiTouch.Count == 1 || tool is DrawingTool)
                    {
                        metadata.Tool = tool;
                        currentTool = tool;

                        // invoke BeginDrawing with original touch point.
                        currentTool.BeginDrawing(metadata.Origin);
                    }
                }

                // The first move past the threshold both begins the tool at the origin and
                // continues it to the current point.
                if (currentTool != null && currentTool.ContinueDrawing(location))
                    InvalidateVisual();

                e.Handled = true;
            }
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            if (_multiTouch.ContainsKey(e.TouchDevice.Id))
            {
                // The touch's tool is read before its entry is removed; a touch that never moved
                // past the threshold has none and leaves nothing behind.
                var currentTool = _multiTouch[e.TouchDevice.Id].Tool;
                _multiTouch.Remove(e.TouchDevice.Id);
                this.ReleaseTouchCapture(e.TouchDevice);
                if (currentTool != null)
                {
                    // As with the mouse, an empty element and its undo entry are dropped before
                    // the tool's undo entry is added.
                    var element = currentTool.EndDrawing(e.GetTouchPoint(this).Position);
                    if (element != null && element.IsEmpty())
                        _drawingPage.Cancel(element);

                    if (currentTool is UndoableTool)
                        _drawingPage.AddUndo(((UndoableTool)currentTool).GetUndoAction());
                    InvalidateVisual();
                }
                e.Handled = true;
            }
        }

        protected override void OnStylusSystemGesture(StylusSystemGestureEventArgs e)
        {
            // A stylus tap opens the text box here because OnMouseLeftButtonDown ignores
            // stylus-promoted clicks.
            if (e.SystemGesture == SystemGesture.Tap && this.DrawingMode == CanvasDrawingMode.Texting)
            {
                this.CloseTextingBox();
                this.OpenTextingBox(e.GetPosition(this));
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Elements paint in list order, so later ones lie on top; DrawingPage.HitTest scans
            // the list backwards to match. The selection decoration paints last.
            foreach (var element in _drawingPage.Elements)
                element.Render(dc);

            if (_selection != null)
                _selection.Decorate.Render(dc);
        }

        public void Drawing(DrawingContext dc)
        {
            var elements = new List<IDrawingElement>();
            // The element list is read and copied on the canvas's dispatcher thread, then rendered
            // on the calling thread; only elements whose IsFrozon returns true are included.
            this.Dispatcher.Invoke(() => { elements.AddRange(_drawingPage.Elements.Where(x => x.IsFrozon())); });
            elements.ForEach(x => x.Render(dc));
        }

        public Transform GetRenderTransform(Size targetSize)
        {
            // Scales the canvas to the target width and shifts it down by half the gap between its
            // 4:3 height and its real height, less the target's same gap in canvas units. For an
            // 800x500 canvas and a 400x300 target: scale 0.5, shift (600 - 500 - 0) / 2 = 50
            // canvas units, which becomes 25 target pixels after scaling.
            var scale = targetSize.Width / RenderSize.Width;
            return new TransformGroup {
                Children = {
                    new TranslateTransform(
                        0,
                        (RenderSize.Width * 0.75 - RenderSize.Height - ((targetSize.Width * 0.75 - targetSize.Height) / scale)) / 2),
                    new ScaleTransform(scale, scale),
                }
            };
        }
    }

    /// <summary>
    /// Per-touch state: Origin is where the touch went down, and Tool stays null until the touch
    /// moves past the threshold or is given a NullTool.
    /// </summary>
    internal class Touch
    {
        public int Timestamp;
        public ITool Tool;
        public Point Origin;
    }

    /// <summary>
    /// Decorate is painted over the page and hit-tested before any element; Items are what gets
    /// moved or erased; Region places the delete button.
    /// </summary>
    internal class Selection
    {
        public IDrawingElement Decorate { get; set; }
        public List<IDrawingElement> Items { get; set; }
        public Rect Region { get; set; }
        public Action RegionChanged;
        public void Offset(Vector delta)
        {
            // Rect is a struct, so Region is copied, offset and stored back; offsetting the
            // property value directly would change only a temporary copy.
            var rect = Region;
            rect.Offset(delta);
            Region = rect;
            if (RegionChanged != null)
                RegionChanged();
        }
    }
}
