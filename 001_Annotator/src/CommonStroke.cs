/*
 * Shared base for freehand strokes held as one PathGeometry drawn with a pen. The public drawing,
 * erase and serialization members run fixed steps and hand the shape-specific work to the
 * subclass's Internal methods. EndDrawing lets the subclass finish the figure and then freezes it;
 * moving goes through an unfrozen copy from BeginMove that EndMove freezes. GetObjectData writes
 * pen and geometry as XAML strings under "pen" and "stroke", which subclass deserializing
 * constructors read back. An erase result of null means unchanged, while a list, possibly empty,
 * replaces the stroke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Markup;
using Common;
using System.Runtime.Serialization;

namespace Annotator
{
    abstract class CommonStroke : IDrawingElement, ISerializable
    {
        protected Pen _pen;
        protected PathGeometry _stroke;
        
        public abstract IDrawingElement BeginMove();
        public abstract void ContinueMove(Vector delta);
        protected abstract void InternalBeginDrawing(Point location);
        protected abstract bool InternalContinueDrawing(Point location);
        protected abstract void InternalEndDrawing(Point location);
        protected abstract IEnumerable<CommonStroke> InternalErase(Rect cutout, bool byPoints);

        public CommonStroke(Pen pen, PathGeometry stroke)
        {
            // The pen must not be null; the geometry may be null until BeginDrawing creates it.
            pen.Freeze();
            _pen = pen;
            _stroke = stroke;
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("pen", XamlWriter.Save(_pen));
            info.AddValue("stroke", XamlWriter.Save(_stroke));
        }

        public void BeginDrawing(Point location)
        {
            InternalBeginDrawing(location);
        }
        public bool ContinueDrawing(Point location)
        {
            return InternalContinueDrawing(location);
        }
        public void EndDrawing(Point location)
        {
            InternalEndDrawing(location);
            // Freezing comes after the subclass's last edit, so the finished stroke can no longer
            // change.
            _stroke.Freeze();
        }

        public void Render(DrawingContext dc)
        {
            dc.DrawGeometry(null, _pen, _stroke);
        }

        public bool IsFrozon()
        {
            return _stroke.IsFrozen;
        }

        public List<IDrawingElement> EraseByPoints(Rect cutout)
        {
            // Cuts out only the part under the cutout, leaving the rest as new strokes.
            return _Erase(cutout, true);
        }
        public List<IDrawingElement> Erase(Rect cutout)
        {
            // Any hit removes the whole stroke.
            return _Erase(cutout, false);
        }

        public bool HitTest(Point location)
        {
            // The cheap bounds check, pen width included, comes first, so the costly stroke test
            // runs only near the stroke.
            return GetBounds().Contains(location) && _stroke.StrokeContains(_pen, location);
        }

        public bool IntersectWith(Geometry lasso, out Rect bounds)
        {
            bounds = _stroke.Bounds;
            // A single click or a straight line leaves a figure with no area, where a geometric
            // intersection may find nothing; the start point is tested against the lasso bounds
            // and the stroke widened by its pen against the lasso instead.
            if (_stroke.Bounds.Width < 0.2 || _stroke.Bounds.Height < 0.2)
            {
                return lasso.Bounds.Contains(_stroke.Figures[0].StartPoint)
                    || Geometry.Combine(_stroke.GetWidenedPathGeometry(_pen), lasso, GeometryCombineMode.Intersect, null).Figures.Count > 0;
            }
            return Geometry.Combine(_stroke, lasso, GeometryCombineMode.Intersect, null).Figures.Count > 0;
        }

        public bool IsEmpty()
        {
            return _stroke.Figures.Count == 0;
        }

        public Rect GetBounds()
        {
            return _stroke.GetRenderBounds(_pen);
        }

        public void EndMove()
        {
            _stroke.Freeze();
        }


        List<IDrawingElement> _Erase(Rect cutout, bool byPoints)
        {
            // Strokes whose bounds miss the cutout skip the subclass work and come back as null.
            IEnumerable<CommonStroke> result = _stroke.Bounds.IntersectsWith(cutout) ? InternalErase(cutout, byPoints) : null;
            if (result != null)
            {
                List<IDrawingElement> strokes = new List<IDrawingElement>();
                foreach (var x in result)
                {
                    // Strokes made by the subclass hold fresh, unfrozen geometry and are frozen
                    // here; this loop is also what runs a lazily built result.
                    x._stroke.Freeze();
                    strokes.Add(x);
                }
                return strokes;
            }
            return null;
        }
    }
}
