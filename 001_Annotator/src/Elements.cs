/*
 * Drawable annotation elements: outlined and filled ellipses, lines, arrows, a selection frame and
 * rotated text. Each element is built during the gesture cycle, where BeginDrawing creates a
 * mutable geometry, ContinueDrawing reshapes it, and EndDrawing freezes it. Moving never touches
 * the frozen original. BeginMove returns an editable copy, which ContinueMove shifts by deltas and
 * EndMove freezes. Erase returns null when the cutout misses and an empty list when the whole
 * element goes. The serializable types store points or rectangles directly and their pen or brush
 * as a XAML string, which RectangleShape.ParseXaml turns back into an object.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Runtime.Serialization;

namespace Annotator
{
    #region Drawing Elements

    /// <summary>
    /// Shared ellipse logic. A subclass supplies only its pen or fill and BeginMove.
    /// </summary>
    internal abstract class CommonEllipseShape : IDrawingElement
    {
        protected Brush _fill;
        protected Pen _pen;
        protected EllipseGeometry _geometry;
        private Point _origin, _previous;

        /// <summary>
        /// The caller's pen and brush objects are frozen here, so later attempts to change them
        /// will throw. Either one may be null, and is then simply not stored.
        /// </summary>
        public CommonEllipseShape(Pen pen, Brush fill)
        {
            if (pen != null)
            {
                pen.Freeze();
                _pen = pen;
            }

            if (fill != null)
            {
                fill.Freeze();
                _fill = fill;
            }
        }

        public CommonEllipseShape(Pen pen, Brush fill, Rect rect)
            : this(pen, fill)
        {
            _geometry = new EllipseGeometry(rect);
            _geometry.Freeze();
        }

        public void Render(DrawingContext dc)
        {
            dc.DrawGeometry(_fill, _pen, _geometry);
        }

        /// <summary>
        /// True once drawing or moving has finished. _geometry must already exist, through the rect
        /// constructor or BeginDrawing.
        /// </summary>
        public bool IsFrozon()
        {
            return _geometry.IsFrozen;
        }

        public void BeginDrawing(Point location)
        {
            // Starts as a zero-size ellipse at the press point, left unfrozen so ContinueDrawing
            // can reshape it.
            _geometry = new EllipseGeometry(new Rect(location, new Size(0.0, 0.0)));
            _previous = location;
            _origin = location;
        }

        public bool ContinueDrawing(Point location)
        {
            if (location != _previous)
            {
                Vector delta = location - _origin;
                Point origin = _origin;
                // Turns the drag into a rectangle with its top-left corner at origin and size
                // |delta|, whichever way the pointer went. For example, from the press point
                // (100,100) to (60,130), delta is (-40,30) and origin becomes (60,100). That gives
                // centre (80,115) and radii 20 and 15.
                if (delta.X < 0 && delta.Y < 0)
                {
                    origin += delta;
                }
                else if (delta.X < 0 && delta.Y >= 0)
                {
                    origin = new Point(origin.X + delta.X, origin.Y);
                }
                else if (delta.X >= 0 && delta.Y < 0)
                {
                    origin = new Point(origin.X, origin.Y + delta.Y);
                }

                _geometry.Center = new Point(origin.X + Math.Abs(delta.X) / 2, origin.Y + Math.Abs(delta.Y) / 2);
                _geometry.RadiusX = Math.Abs(delta.X) / 2;
                _geometry.RadiusY = Math.Abs(delta.Y) / 2;
                _previous = location;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Freezing ends editing, and any later change to this geometry throws.
        /// </summary>
        public void EndDrawing(Point location)
        {
            _geometry.Freeze();
        }

        /// <summary>
        /// The cheap bounds test comes first. The exact test intersects the ellipse area, so a
        /// cutout inside an unfilled ellipse still removes it, and any overlap deletes the entire
        /// ellipse.
        /// </summary>
        public List<IDrawingElement> Erase(Rect cutout)
        {
            if (_geometry.Bounds.IntersectsWith(cutout))
            {
                RectangleGeometry rect = new RectangleGeometry(cutout);
                PathGeometry intersected = Geometry.Combine(_geometry, rect, GeometryCombineMode.Intersect, null);
                if (intersected.Figures.Count > 0)
                {
                    return new List<IDrawingElement>();
                }
            }

            return null;
        }

        /// <summary>
        /// A filled ellipse is hit anywhere inside. An outlined one is hit only on its stroke,
        /// widened by the pen thickness.
        /// </summary>
        public bool HitTest(Point location)
        {
            if (_fill != null)
            {
                return _geometry.FillContains(location);
            }
            else
            {
                return _geometry.StrokeContains(_pen, location);
            }
        }

        /// <summary>
        /// Bounds is set even when the result is false. It excludes the pen thickness.
        /// </summary>
        public bool IntersectWith(Geometry lasso, out Rect bounds)
        {
            PathGeometry intersected = Geometry.Combine(_geometry, lasso, GeometryCombineMode.Intersect, null);
            bounds = _geometry.Bounds;
            return intersected.Figures.Count > 0;
        }

        /// <summary>
        /// Empty only when both radii are zero. A flat ellipse with one zero radius still counts.
        /// </summary>
        public bool IsEmpty()
        {
            return _geometry.RadiusX == 0.0 && _geometry.RadiusY == 0.0;
        }

        /// <summary>
        /// Includes the pen thickness. With no pen, as in the filled ellipse, this is the
        /// geometry's own bounds.
        /// </summary>
        public Rect GetBounds()
        {
            return _geometry.GetRenderBounds(_pen);
        }

        public abstract IDrawingElement BeginMove();

        /// <summary>
        /// Valid only on a BeginMove copy, since the geometry of a finished element is frozen.
        /// </summary>
        public void ContinueMove(Vector delta)
        {
            _geometry.Center += delta;
        }

        public void EndMove()
        {
            _geometry.Freeze();
        }
    }

    [Serializable]
    internal class EllipseShape : CommonEllipseShape, ISerializable
    {
        public EllipseShape(Pen pen)
            : base(pen, null)
        { }

        /// <summary>
        /// Rebuilds the ellipse from the saved XAML pen and bounding rectangle. The geometry is
        /// frozen again by the base constructor.
        /// </summary>
        protected EllipseShape(SerializationInfo info, StreamingContext context)
            : base((Pen)RectangleShape.ParseXaml((string)info.GetValue("pen", typeof(string))), null, (Rect)info.GetValue("rect", typeof(Rect)))
        { }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // An ellipse's geometry bounds are exactly the rectangle that the constructor needs.
            info.AddValue("rect", _geometry.Bounds);
            info.AddValue("pen", XamlWriter.Save(_pen));
        }

        public override IDrawingElement BeginMove()
        {
            // Clone yields an unfrozen copy of the geometry, so the new element can be moved while
            // this one stays as it is.
            var e = _geometry.Clone();
            return new EllipseShape(_pen) { _geometry = e };
        }
    }

    [Serializable]
    internal class FilledEllipseShape : CommonEllipseShape, ISerializable
    {
        public FilledEllipseShape(Brush fill)
            : base(null, fill)
        { }

        protected FilledEllipseShape(SerializationInfo info, StreamingContext context)
            : base(null, (Brush)RectangleShape.ParseXaml((string)info.GetValue("fill", typeof(string))), (Rect)info.GetValue("rect", typeof(Rect)))
        { }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("rect", _geometry.Bounds);
            info.AddValue("fill", XamlWriter.Save(_fill));
        }

        public override IDrawingElement BeginMove()
        {
            var e = _geometry.Clone();
            return new FilledEllipseShape(_fill) { _geometry = e };
        }
    }

    [Serializable]
    internal class LineShape : IDrawingElement, ISerializable
    {
        private Pen _pen;
        private LineGeometry _geometry;
        private Point _origin, _previous;

        public LineShape(Pen pen)
        {
            pen.Freeze();
            _pen = pen;
        }

        /// <summary>
        /// Pen is kept as given, not frozen. The geometry is frozen at once, as for a finished
        /// line.
        /// </summary>
        public LineShape(Pen pen, Point startPoint, Point endPoint)
        {
            _pen = pen;
            _geometry = new LineGeometry(startPoint, endPoint);
            _geometry.Freeze();
        }

        protected LineShape(SerializationInfo info, StreamingContext context)
            : this((Pen)RectangleShape.ParseXaml((string)info.GetValue("pen", typeof(string))), (Point)info.GetValue("start", typeof(Point)), (Point)info.GetValue("end", typeof(Point)))
        { }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("start", _geometry.StartPoint);
            info.AddValue("end", _geometry.EndPoint);
            info.AddValue("pen", XamlWriter.Save(_pen));
        }

        public void Render(DrawingContext dc)
        {
            dc.DrawGeometry(null, _pen, _geometry);
        }

        public bool IsFrozon()
        {
            return _geometry.IsFrozen;
        }

        public void BeginDrawing(Point location)
        {
            _geometry = new LineGeometry(location, location);
            _previous = location;
            _origin = location;
        }

        /// <summary>
        /// Only the end point follows the pointer. The start stays at the press point.
        /// </summary>
        public bool ContinueDrawing(Point location)
        {
            if (location != _previous)
            {
                _geometry.EndPoint = location;
                _previous = location;
                return true;
            }

            return false;
        }

        public void EndDrawing(Point location)
        {
            _geometry.Freeze();
        }

        public List<IDrawingElement> Erase(Rect cutout)
        {
            // Any crossing of the cutout, as Common.Algorithms reports it, removes the whole line.
            if (Common.Algorithms.LineIntersectsWithRect(_geometry.StartPoint, _geometry.EndPoint, cutout))
            {
                return new List<IDrawingElement>();
            }

            return null;
        }

        public bool HitTest(Point location)
        {
            return _geometry.StrokeContains(_pen, location);
        }

        public bool IntersectWith(Geometry lasso, out Rect bounds)
        {
            bounds = _geometry.Bounds;
            // The line is widened by the pen first, because a bare line has no area to intersect
            // with the lasso.
            PathGeometry widened = _geometry.GetWidenedPathGeometry(_pen);
            PathGeometry intersected = Geometry.Combine(widened, lasso, GeometryCombineMode.Intersect, null);
            return intersected.Figures.Count > 0;
        }

        public bool IsEmpty()
        {
            return _geometry.StartPoint == _geometry.EndPoint;
        }

        public Rect GetBounds()
        {
            return _geometry.GetRenderBounds(_pen);
        }

        /// <summary>
        /// The cloned geometry is unfrozen, so the copy can be shifted.
        /// </summary>
        public IDrawingElement BeginMove()
        {
            var e = _geometry.Clone();
            return new LineShape(_pen) { _geometry = e };
        }

        public void ContinueMove(Vector delta)
        {
            _geometry.StartPoint += delta;
            _geometry.EndPoint += delta;
        }

        public void EndMove()
        {
            _geometry.Freeze();
        }
    }

    /// <summary>
    /// An arrow kept as its two end points plus a path geometry rebuilt from them. The points are
    /// what is saved and erased against.
    /// </summary>
    [Serializable]
    internal class ArrowShape : IDrawingElement, ISerializable
    {
        private Pen _pen;
        private PathGeometry _geometry;
        private Point _startPoint, _endPoint;
        private Point _origin, _previous;

        public ArrowShape(Pen pen)
        {
            pen.Freeze();
            _pen = pen;
        }

        public ArrowShape(Pen pen, Point startPoint, Point endPoint)
        {
            _pen = pen;
            _geometry = CreateArrowGeometry(_startPoint = startPoint, _endPoint = endPoint, pen.Thickness);
            _geometry.Freeze();
        }

        protected ArrowShape(SerializationInfo info, StreamingContext context)
            : this((Pen)RectangleShape.ParseXaml((string)info.GetValue("pen", typeof(string))), (Point)info.GetValue("start", typeof(Point)), (Point)info.GetValue("end", typeof(Point)))
        { }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("start", _startPoint);
            info.AddValue("end", _endPoint);
            info.AddValue("pen", XamlWriter.Save(_pen));
        }

        public void Render(DrawingContext dc)
        {
            dc.DrawGeometry(null, _pen, _geometry);
        }

        public bool IsFrozon()
        {
            return _geometry.IsFrozen;
        }

        public void BeginDrawing(Point location)
        {
            _geometry = CreateArrowGeometry(_startPoint = location, _endPoint = location, _pen.Thickness);
            _previous = location;
            _origin = location;
        }

        public bool ContinueDrawing(Point location)
        {
            if (location != _previous)
            {
                // The path is rebuilt on every move, not edited in place. Only the end point
                // changes.
                _geometry = CreateArrowGeometry(_startPoint, _endPoint = location, _pen.Thickness);
                _previous = location;
                return true;
            }

            return false;
        }

        public void EndDrawing(Point location)
        {
            _geometry.Freeze();
        }

        public List<IDrawingElement> Erase(Rect cutout)
        {
            if (Common.Algorithms.LineIntersectsWithRect(_startPoint, _endPoint, cutout))
            {
                return new List<IDrawingElement>();
            }

            return null;
        }

        public bool HitTest(Point location)
        {
            return _geometry.StrokeContains(_pen, location);
        }

        public bool IntersectWith(Geometry lasso, out Rect bounds)
        {
            bounds = _geometry.Bounds;
            PathGeometry widened = _geometry.GetWidenedPathGeometry(_pen);
            PathGeometry intersected = Geometry.Combine(widened, lasso, GeometryCombineMode.Intersect, null);
            return intersected.Figures.Count > 0;
        }

        public bool IsEmpty()
        {
            return _startPoint == _endPoint;
        }

        public Rect GetBounds()
        {
            return _geometry.GetRenderBounds(_pen);
        }

        /// <summary>
        /// The copy's geometry is frozen by the constructor, but each ContinueMove builds a fresh,
        /// unfrozen one from the shifted points.
        /// </summary>
        public IDrawingElement BeginMove()
        {
            return new ArrowShape(_pen, _startPoint, _endPoint);
        }

        public void ContinueMove(Vector delta)
        {
            _geometry = CreateArrowGeometry(_startPoint += delta, _endPoint += delta, _pen.Thickness);
        }

        public void EndMove()
        {
            _geometry.Freeze();
        }

        /// <summary>
        /// Builds a shaft and two barbs at the end point. The angle of start relative to end is
        /// turned into y-up form, which is why the Y terms are subtracted. For example, from (0,0)
        /// to (100,0) with pen thickness 2: angle is π, length is 12, and the barbs run to about
        /// (90.1,-6.8) and (90.1,6.8), each 0.6 rad off the shaft.
        /// </summary>
        public static PathGeometry CreateArrowGeometry(Point startPoint, Point endPoint, double penThickness)
        {
            double angle = Math.Atan2(startPoint.Y - endPoint.Y, startPoint.X - endPoint.X);
            angle = angle > 0 ? Math.PI * 2 - angle : -angle;
            double arrowLength = 8 + penThickness * 2;
            double arrowAngle = 0.6;
            Point arrowPoint1 = new Point(endPoint.X + arrowLength * Math.Cos(angle - arrowAngle), endPoint.Y - arrowLength * Math.Sin(angle - arrowAngle));
            Point arrowPoint2 = new Point(endPoint.X + arrowLength * Math.Cos(angle + arrowAngle), endPoint.Y - arrowLength * Math.Sin(angle + arrowAngle));
            // Three open figures, so stroking with the pen draws three lines and nothing is
            // filled.
            var line = new PathFigure(startPoint, new[] { new LineSegment(endPoint, true) }, false);
            var arrow1 = new PathFigure(endPoint, new[] { new LineSegment(arrowPoint1, true) }, false);
            var arrow2 = new PathFigure(endPoint, new[] { new LineSegment(arrowPoint2, true) }, false);
            return new PathGeometry(new[] { line, arrow1, arrow2 });
        }
    }

    internal class SelectionShape : CommonRectangleShape
    {
        public SelectionShape(Pen pen)
            : base(pen, null)
        { }

        public SelectionShape(Pen pen, Rect region)
            : base(pen, null, region)
        { }

        /// <summary>
        /// Hit anywhere inside the frame, not only on its dashed edge, so a press inside a
        /// selection lands on it.
        /// </summary>
        public override bool HitTest(Point location)
        {
            return _geometry.Rect.Contains(location);
        }

        public override IDrawingElement BeginMove()
        {
            var e = _geometry.Clone();
            return new SelectionShape(_pen) { _geometry = e };
        }
    }

    /// <summary>
    /// Text placed at a point and rotated about that point. A fixed axis-aligned box around the
    /// rotated glyphs is used for hit testing, erasing and lasso tests.
    /// </summary>
    [Serializable]
    internal class TextElement : IDrawingElement, ISerializable
    {
        private FormattedText _text;
        private string _fontName;
        private double _fontSize;
        private SolidColorBrush _brush;
        private Point _location;
        private Rect _bounds;
        private double _angle;

        public TextElement(string text, string font, double size, SolidColorBrush brush, Point location, double angle)
        {
            _text = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(font), size, brush);
            _fontName = font;
            _fontSize = size;
            _brush = brush;
            _location = location;
            _angle = angle;
            // Bounds come from the glyph outlines rotated by angle degrees about location. The
            // brush is frozen only after the text is formatted with it.
            var textGeometry = _text.BuildGeometry(location);
            textGeometry.Transform = new RotateTransform(angle, _location.X, _location.Y);
            _bounds = textGeometry.Bounds;
            brush.Freeze();
        }

        /// <summary>
        /// Restores the text from its saved fields. The colour comes back from its XAML form.
        /// </summary>
        public TextElement(SerializationInfo info, StreamingContext context)
            : this((string)info.GetValue("text", typeof(string)), (string)info.GetValue("font", typeof(string)), 
            (double)info.GetValue("size", typeof(double)), (SolidColorBrush)RectangleShape.ParseXaml((string)info.GetValue("color", typeof(string))), 
            (Point)info.GetValue("location", typeof(Point)), (double)info.GetValue("angle", typeof(double)))
        { }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("text", _text.Text);
            info.AddValue("font", _fontName);
            info.AddValue("size", _fontSize);
            info.AddValue("color", XamlWriter.Save(_brush));
            info.AddValue("location", _location);
            info.AddValue("angle", _angle);
        }

        public void Render(DrawingContext dc)
        {
            // Applies the same rotation that the bounds were computed with, and pops it so later
            // elements are not rotated.
            dc.PushTransform(new RotateTransform(_angle, _location.X, _location.Y));
            dc.DrawText(_text, _location);
            dc.Pop();
        }

        /// <summary>
        /// Always reported frozen, as the element has no geometry that drawing edits.
        /// </summary>
        public bool IsFrozon()
        {
            return true;
        }

        public List<IDrawingElement> Erase(Rect cutout)
        {
            // Any overlap with the box removes the whole text, including overlap in the box's
            // empty corners when the text is rotated.
            if (_bounds.IntersectsWith(cutout))
            {
                return new List<IDrawingElement>();
            }

            return null;
        }

        public bool HitTest(Point location)
        {
            return _bounds.Contains(location);
        }

        public bool IntersectWith(Geometry lasso, out Rect bounds)
        {
            RectangleGeometry rect = new RectangleGeometry(_bounds);
            PathGeometry intersected = Geometry.Combine(rect, lasso, GeometryCombineMode.Intersect, null);
            bounds = _bounds;
            return intersected.Figures.Count > 0;
        }

        public Rect GetBounds()
        {
            return _bounds;
        }

        public void BeginDrawing(Point location)
        { }

        public bool ContinueDrawing(Point location)
        {
            return false;
        }

        /// <summary>
        /// The text goes where the pointer is released. The bounds are rebuilt there using the same
        /// rotation.
        /// </summary>
        public void EndDrawing(Point location)
        {
            _location = location;
            var textGeometry = _text.BuildGeometry(location);
            textGeometry.Transform = new RotateTransform(_angle, _location.X, _location.Y);
            _bounds = textGeometry.Bounds;
        }

        public bool IsEmpty()
        {
            return String.IsNullOrWhiteSpace(_text.Text);
        }

        public IDrawingElement BeginMove()
        {
            // Builds a fresh copy from the stored values, so moving it leaves this instance where
            // it is.
            return new TextElement(_text.Text, _fontName, _fontSize, _brush, _location, _angle);
        }

        /// <summary>
        /// The rotation centre moves with the location, so shifting the old box by the same delta
        /// gives the same result as rebuilding it.
        /// </summary>
        public void ContinueMove(Vector delta)
        {
            _location += delta;
            _bounds.Offset(delta);
        }

        /// <summary>
        /// Nothing is frozen during a move, so there is nothing to finish.
        /// </summary>
        public void EndMove()
        {
            // Do nothing
        }
    }
    #endregion
}
