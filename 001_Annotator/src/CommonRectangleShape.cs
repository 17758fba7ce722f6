/*
 * Base for elements kept as one RectangleGeometry with an optional pen and fill. Drawing drags a
 * rectangle from a fixed corner; moving shifts an unfrozen clone made by a subclass's BeginMove;
 * EndDrawing and EndMove freeze the geometry. Erasing is all or nothing, and hit testing depends
 * on whether a fill is set. Pen and fill are frozen on construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common;

namespace Annotator
{
    abstract class CommonRectangleShape : IDrawingElement
    {
        protected Brush _fill;
        protected Pen _pen;

        protected RectangleGeometry _geometry;
        /// <summary>
        /// Corner where the drag began; it stays fixed while the opposite corner follows the
        /// pointer.
        /// </summary>
        Point _origin;
        /// <summary>
        /// Last location used, so a repeated equal location causes no update.
        /// </summary>
        Point _previous;
        
        public abstract IDrawingElement BeginMove();

        public CommonRectangleShape(Pen pen, Brush fill)
        {
            // A null pen or fill stays null, and Render then draws no outline or no fill.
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
        public CommonRectangleShape(Pen pen, Brush fill, Rect rect)
            : this(pen, fill)
        {
            _geometry = new RectangleGeometry(rect);
            _geometry.Freeze();
        }

        public void Render(DrawingContext dc)
        {
            dc.DrawGeometry(_fill, _pen, _geometry);
        }

        public bool IsFrozon()
        {
            return _geometry.IsFrozen;
        }

        public void BeginDrawing(Point location)
        {
            _geometry = new RectangleGeometry(new Rect(location, new Size(0, 0)));
            _previous = location;
            _origin = location;
        }
        public bool ContinueDrawing(Point location)
        {
            if (location != _previous)
            {
                // Rect cannot take a negative size, so the top-left corner is picked from origin
                // and pointer and the size is taken as absolute. Example: origin (10,10) and
                // location (4,15) give v = (−6,5), corner (4,10) and size 6 by 5.
                Vector v = location - _origin;
                Point p = _origin;
                if (v.X < 0 && v.Y < 0)
                {
                    p = p + v;
                }
                else if (v.X < 0 && v.Y >= 0)
                {
                    p = new Point(p.X + v.X, p.Y);
                }
                else if (v.X >= 0 && v.Y < 0)
                {
                    p = new Point(p.X, p.Y + v.Y);
                }
                _geometry.Rect = new Rect(p, new Size(Math.Abs(v.X), Math.Abs(v.Y)));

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
            // Null leaves the shape untouched when the cutout misses it, or when an unfilled
            // shape's bounds hold the whole cutout; any other overlap returns an empty list, which
            // removes it.
            if (!_geometry.Bounds.IntersectsWith(cutout) || (_fill == null && _geometry.Bounds.Contains(cutout))) return null;

            return new List<IDrawingElement>();
        }

        public virtual bool HitTest(Point location)
        {
            // An unfilled shape is hit only on its outline as drawn by the pen; a filled one
            // anywhere inside the rectangle.
            return _fill == null ? _geometry.StrokeContains(_pen, location) : _geometry.Rect.Contains(location);
        }

        public bool IntersectWith(Geometry lasso, out Rect bounds)
        {
            PathGeometry intersection = Geometry.Combine(_geometry, lasso, GeometryCombineMode.Intersect, null);
            // bounds is set to the geometry's bounds whether or not the lasso meets it.
            bounds = _geometry.Bounds;
            return intersection.Figures.Count > 0;
        }

        public bool IsEmpty()
        {
            // Only a rectangle with both zero width and zero height counts as empty; a zero-width
            // line does not.
            return _geometry.Rect.Width == 0 && _geometry.Rect.Height == 0;
        }

        public Rect GetBounds()
        {
            // Includes the pen's thickness, unlike Bounds.
            return _geometry.GetRenderBounds(_pen);
        }

        public void ContinueMove(Vector delta)
        {
            // Needs an unfrozen geometry, as given by the clone made in BeginMove.
            _geometry.Rect = new Rect(_geometry.Rect.Location + delta, _geometry.Rect.Size);
        }

        public void EndMove()
        {
            _geometry.Freeze();
        }
    }
}
