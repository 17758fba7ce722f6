/*
 * Records a freehand stroke as a polyline: one PathGeometry figure with a single PolyLineSegment
 * that gains a point whenever the pointer moves far enough. Drawing input arrives from the
 * CommonStroke base through the Internal methods, and moving shifts an unfrozen clone from
 * BeginMove. Erasing copies the start point and the segment points into one array, cuts it where
 * the cutout crosses, and turns each kept run into a new CurveStroke with the same pen. GetRegion
 * gives a closed copy of the path as an area.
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
    [Serializable()]
    class CurveStroke : CommonStroke
    {
        /// <summary>
        /// Last point added to the polyline, used for the distance filter.
        /// </summary>
        Point _previous;

        public CurveStroke(Pen pen)
            : base(pen, null)
        {
            
        }
        public CurveStroke(Pen pen, PathGeometry stroke)
            : base(pen, stroke)
        {
            
        }

        /// <summary>
        /// Rebuilds the stroke from the "pen" and "stroke" XAML strings written by
        /// CommonStroke.GetObjectData.
        /// </summary>
        protected CurveStroke(SerializationInfo info, StreamingContext context)
            : this((Pen)ParseXaml((string)info.GetValue("pen", typeof(string))),
                   (PathGeometry)ParseXaml((string)info.GetValue("stroke", typeof(string)))) {
                       // The rest of the class casts the first segment to PolyLineSegment, so a
                       // single LineSegment read back is replaced by a poly segment holding its
                       // point.
                       if (_stroke.Figures[0].Segments[0] is LineSegment)
                       {
                           _stroke.Figures[0].Segments[0] = new PolyLineSegment(new Point[]
                           {
                               ((LineSegment)_stroke.Figures[0].Segments[0]).Point
                           }, true);
                       }
								 _stroke.Freeze();
                   }

        /// <summary>
        /// Reads each XAML node once and throws SerializationException if an object element's type
        /// is unresolved or is neither Freezable nor NullExtension, before XamlReader.Parse builds
        /// anything.
        /// </summary>
        static object ParseXaml(string xaml)
        {
            using (var reader = new System.Xaml.XamlXmlReader(new System.IO.StringReader(xaml), XamlReader.GetWpfSchemaContext()))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xaml.XamlNodeType.StartObject)
                    {
                        Type type = reader.Type.UnderlyingType;
                        if (type == null || !(typeof(Freezable).IsAssignableFrom(type) || type == typeof(NullExtension)))
                            throw new SerializationException("Unexpected type in XAML: " + reader.Type.Name);
                    }
                }
            }
            return XamlReader.Parse(xaml);
        }

        public PathGeometry GetRegion()
        {
            // The figure is closed so the path bounds an area; the segment is cloned rather than
            // shared with the stroke.
            PathFigure region = new PathFigure(_stroke.Figures[0].StartPoint, new[] { _stroke.Figures[0].Segments[0].Clone() }, true);
            return new PathGeometry(new[] { region });
        }

        public override IDrawingElement BeginMove()
        {
            // The clone is unfrozen, so ContinueMove can change the copy while this stroke stays
            // frozen until EndMove.
            return new CurveStroke(_pen, _stroke.Clone());
        }

        public override void ContinueMove(Vector delta)
        {
            _stroke.Figures[0].StartPoint += delta;
            PolyLineSegment region = (PolyLineSegment)_stroke.Figures[0].Segments[0];
            for (int i = 0; i < region.Points.Count; i++)
			{
			    region.Points[i] += delta;
			}
        }
        protected override void InternalBeginDrawing(Point location)
        {
            PolyLineSegment polyline = new PolyLineSegment() { IsStroked = true, IsSmoothJoin = true };
            _stroke = new PathGeometry(new PathFigure[] { new PathFigure(location, new PathSegment[] { polyline }, false) });
            _previous = location;
        }
        protected override bool InternalContinueDrawing(Point location)
        {
            // Only moves longer than 2 units add a point. Example: from (0,0), (1,1) is about 1.41
            // away and is dropped; (2,2) is about 2.83 away and is added.
            if ((_previous - location).Length > 2)
            {
                PolyLineSegment polyline = (PolyLineSegment)_stroke.Figures[0].Segments[0];
                polyline.Points.Add(location);
                _previous = location;
                return true;
            }
            return false;
        }
        protected override void InternalEndDrawing(Point location)
        {
            PolyLineSegment polyline = (PolyLineSegment)_stroke.Figures[0].Segments[0];
            // A click without such a move leaves no segment point, so the end location is added to
            // give the figure one.
            if (polyline.Points.Count == 0)
            {
                polyline.Points.Add(location);
            }
        }
        protected override IEnumerable<CommonStroke> InternalErase(Rect cutout, bool byPoints)
        {
            List<PathFigure> newFigures = new List<PathFigure>();

            // Entry 0 is the start point; entry k is the k-th segment point.
            Point[] points = ClonePoints(_stroke.Figures[0]);
            Rect expandedCutout = new Rect(cutout.Location, cutout.Size);
            // Cut points are found against a copy of the cutout grown by 1 on every side.
            expandedCutout.Inflate(1, 1);

            bool inPieceToErase = false;
            bool toErase = false;
            int from = 0;
            for (int i = 0; i < points.Length; i++)
            {
                // Each entry tests the line to the next one, and the last entry is tested as a
                // single point. Without byPoints any hit removes the whole stroke through an empty
                // list.
                if (i < points.Length - 1 ? Algorithms.LineIntersectsWithRect(points[i], points[i + 1], cutout) : cutout.Contains(points[i]))
                {
                    //segmnet is removed
                    if (!byPoints) return new List<CommonStroke>();

                    if (!inPieceToErase)
                    {
                        // A run that starts outside the cutout closes the kept piece where line
                        // i→i+1 meets the grown cutout; if entry i is inside, nothing is closed.
                        if (!cutout.Contains(points[i]))
                        {
                            Point start = Algorithms.FindIntersection(points[i], points[i + 1], expandedCutout);
                            newFigures.Add(CreateFigure(points, from, i, start));
                        }
                        inPieceToErase = true;
                        toErase = true;
                    }
                }
                else
                {
                    if (inPieceToErase)
                    {
                        // On leaving a run, entry i−1 is replaced by where line i−1→i meets the
                        // grown cutout and starts the next piece.
                        from = i - 1;
                        points[from] = Algorithms.FindIntersection(points[i], points[i - 1], expandedCutout);
                        inPieceToErase = false;
                    }
                }
            }
            // Null tells the caller the stroke is unchanged.
            if (!toErase) return null;

            if (!inPieceToErase) newFigures.Add(CreateFigure(points, from, points.Length - 2, points[points.Length - 1]));
            return newFigures.Select(x => new CurveStroke(_pen, new PathGeometry(new PathFigure[] { x })));
        }

        Point[] ClonePoints(PathFigure figure)
        {
            PointCollection points = ((PolyLineSegment)figure.Segments[0]).Points;
            // Example: a segment with 3 points gives 4 entries.
            Point[] allPoints = new Point[points.Count + 1];
            allPoints[0] = figure.StartPoint;
            Array.Copy(points.ToArray(), 0, allPoints, 1, points.Count);
            return allPoints;
        }
        /// <summary>
        /// Builds an open figure starting at entry from, adding entries from+1 to to and then end.
        /// </summary>
        PathFigure CreateFigure(Point[] points, int from, int to, Point end)
        {
            PolyLineSegment polyline = new PolyLineSegment()
            {
                IsStroked = true,
                IsSmoothJoin = true,
                Points = new PointCollection(points.Length),
            };
            for (int i = from + 1; i <= to; i++)
            {
                polyline.Points.Add(points[i]);
            }
            polyline.Points.Add(end);

            return new PathFigure(points[from], new PathSegment[] { polyline }, false);
        }
    }
}
