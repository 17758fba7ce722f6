/*
 * Records a freehand stroke as smoothed quadratic Bézier curves in one PathGeometry figure. The
 * figure holds a single PolyQuadraticBezierSegment whose points come in control/end pairs. Drawing
 * input arrives from the CommonStroke base through InternalBeginDrawing, InternalContinueDrawing
 * and InternalEndDrawing, which place one pair per new input after the first. Moving works on an
 * unfrozen clone returned by BeginMove. Erasing flattens the pairs into BezierPoint entries, cuts
 * the chain where the cutout crosses it, and rebuilds each surviving run as a new stroke. The
 * deserializing constructor restores pen and geometry from XAML strings that ParseXaml checks
 * first.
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
    class BezierStroke : CommonStroke
    {
        /// <summary>
        /// Inputs not yet turned into a pair: the pending control point and, for a moment, the
        /// input after it; _count says how many slots are filled.
        /// </summary>
        Point[] _points;
        int _count;

        public BezierStroke(Pen pen)
            : base(pen, null)
        {

        }
        public BezierStroke(Pen pen, PathGeometry stroke)
            : base(pen, stroke)
        {

        }

        /// <summary>
        /// Rebuilds the stroke from the "pen" and "stroke" XAML strings written by
        /// CommonStroke.GetObjectData.
        /// </summary>
        protected BezierStroke(SerializationInfo info, StreamingContext context)
            : this((Pen)ParseXaml((string)info.GetValue("pen", typeof(string))),
                   (PathGeometry)ParseXaml((string)info.GetValue("stroke", typeof(string)))) {
                        // Every other method casts the first segment to
                        // PolyQuadraticBezierSegment, so a single QuadraticBezierSegment read back
                        // from XAML is replaced by a poly segment with the same two points.
                        if (_stroke.Figures[0].Segments[0] is QuadraticBezierSegment)
                        {
                            var segment = (QuadraticBezierSegment)_stroke.Figures[0].Segments[0];
                            _stroke.Figures[0].Segments[0] = new PolyQuadraticBezierSegment(new[] { segment.Point1, segment.Point2 }, true);
                        }
								  _stroke.Freeze();
                   }

        /// <summary>
        /// Reads every XAML node once before anything is built, and throws SerializationException
        /// if an object element's type is unresolved or is neither a Freezable nor a NullExtension;
        /// only then does XamlReader.Parse create the object.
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

        public override IDrawingElement BeginMove()
        {
            // The clone is unfrozen, so ContinueMove can change the copy while this stroke stays
            // frozen; EndMove freezes the copy again.
            return new BezierStroke(_pen, _stroke.Clone());
        }

        public override void ContinueMove(Vector delta)
        {
            // The start point and every control and end point shift by the same delta, so the
            // shape is kept.
            _stroke.Figures[0].StartPoint += delta;
            PolyQuadraticBezierSegment region = (PolyQuadraticBezierSegment)_stroke.Figures[0].Segments[0];
            for (int i = 0; i < region.Points.Count; i++)
            {
                region.Points[i] += delta;
            }
        }

        protected override void InternalBeginDrawing(Point location)
        {
            PolyQuadraticBezierSegment polyline = new PolyQuadraticBezierSegment() { IsStroked = true, IsSmoothJoin = true };
            _stroke = new PathGeometry(new PathFigure[] { new PathFigure(location, new PathSegment[] { polyline }, false) });
            _points = new Point[2];
            _count = 0;
        }
        protected override bool InternalContinueDrawing(Point location)
        {
            // _points holds the pending control point, which has not been placed yet, and the
            // input after it.
            _points[_count++] = location;
            if (_count == 2)
            {
                // The end point is the midpoint between the pending control point and the new
                // input, so consecutive curves meet without a corner. Example: start (0,0), then
                // (10,0) is only stored; (10,10) then adds control (10,0) and end (10,5), and
                // (10,10) becomes the pending control point.
                Point end = new Point((_points[0].X + _points[1].X) / 2, (_points[0].Y + _points[1].Y) / 2);
                PolyQuadraticBezierSegment polyline = (PolyQuadraticBezierSegment)_stroke.Figures[0].Segments[0];
                polyline.Points.Add(_points[0]);
                polyline.Points.Add(end);
                _points[0] = _points[1];
                _count = 1;
                // True tells the caller a pair was added; false means the input was only stored.
                return true;
            }
            return false;
        }
        protected override void InternalEndDrawing(Point location)
        {
            PolyQuadraticBezierSegment polyline = (PolyQuadraticBezierSegment)_stroke.Figures[0].Segments[0];
            if (polyline.Points.Count == 0)
            {
                // Until a pair is placed at most one input is pending, so the end point is added
                // as both control and end, and a click still makes one valid pair.
                polyline.Points.Add(location);
                polyline.Points.Add(location);
            }
        }

        protected override IEnumerable<CommonStroke> InternalErase(Rect cutout, bool byPoints)
        {
            List<PathFigure> newFigures = new List<PathFigure>();

            // Entry 0 is the start point with control and end equal; entry k is the k-th
            // control/end pair.
            BezierPoint[] points = ClonePoints(_stroke.Figures[0]);
            // Cut points are found against a copy of the cutout grown by 1 on every side.
            Rect expandedCutout = new Rect(cutout.Location, cutout.Size);
            expandedCutout.Inflate(1, 1);

            bool inPieceToErase = false;
            bool toErase = false;
            int from = 0;
            for (int i = 0; i < points.Length; i++)
            {
                // The hit test uses the straight chord between consecutive end points, not the
                // curve, and the last entry is tested as a single point. Example: with four
                // entries, i = 0 to 2 test chords 0–1, 1–2 and 2–3, and i = 3 tests whether end 3
                // lies in the cutout.
                if (i < points.Length - 1 ? Algorithms.LineIntersectsWithRect(points[i].End, points[i + 1].End, cutout) : cutout.Contains(points[i].End))
                {
                    //segmnet is removed
                    if (!byPoints) return new List<CommonStroke>();

                    // Without byPoints any hit removes the whole stroke, signalled by an empty
                    // list. Otherwise only the first hit of a run closes the piece before it;
                    // later hits in the same run change nothing.
                    if (!inPieceToErase)
                    {
                        // If entry i is outside the cutout, the kept piece ends where chord i→i+1
                        // meets the grown cutout, added as a pair whose control equals its end so
                        // that last bit is straight; if entry i is inside, no piece is closed
                        // here.
                        if (!cutout.Contains(points[i].End))
                        {
                            Point start = Algorithms.FindIntersection(points[i].End, points[i + 1].End, expandedCutout);
                            newFigures.Add(CreateFigure(points, from, i, new BezierPoint() { Control = start, End = start }));
                        }
                        inPieceToErase = true;
                        toErase = true;
                    }
                }
                else
                {
                    if (inPieceToErase)
                    {
                        // On leaving a run, entry i−1, which lies in the erased part, is moved to
                        // where chord i−1→i meets the grown cutout and starts the next piece;
                        // giving entry i the same control point makes its first curve straight.
                        from = i - 1;
                        points[i].Control =
                            points[from].End =
                            points[from].Control = Algorithms.FindIntersection(points[i].End, points[i - 1].End, expandedCutout);
                        inPieceToErase = false;
                    }
                }
            }
            // Null means the stroke is untouched, and the caller keeps it.
            if (!toErase) return null;

            // A stroke that does not end inside the cutout keeps its tail from the last cut to the
            // final entry. Example: five entries with only chord 1–2 hit and entry 1 outside give
            // two pieces: entries 0–1 ending at the first cut point, and the second cut point
            // followed by entries 2–4.
            if (!inPieceToErase) newFigures.Add(CreateFigure(points, from, points.Length - 2, points[points.Length - 1]));
            // The result is built lazily; CommonStroke._Erase enumerates it and freezes each new
            // stroke.
            return newFigures.Select(x => new BezierStroke(_pen, new PathGeometry(new PathFigure[] { x })));
        }
        BezierPoint[] ClonePoints(PathFigure figure)
        {
            PointCollection points = ((PolyQuadraticBezierSegment)figure.Segments[0]).Points;
            // Example: 6 points, that is three pairs, give 4 entries.
            BezierPoint[] allPoints = new BezierPoint[points.Count / 2 + 1];
            allPoints[0] = new BezierPoint() { Control = figure.StartPoint, End = figure.StartPoint };
            for (int i = 0; i < points.Count / 2; i++)
            {
                allPoints[i + 1] = new BezierPoint() { Control = points[i * 2], End = points[i * 2 + 1] };
            }
            return allPoints;
        }
        /// <summary>
        /// Starts the figure at entry from's end point, adds the pairs of entries from+1 to to,
        /// then the given end pair.
        /// </summary>
        PathFigure CreateFigure(BezierPoint[] points, int from, int to, BezierPoint end)
        {
            PolyQuadraticBezierSegment polyline = new PolyQuadraticBezierSegment()
            {
                IsStroked = true,
                IsSmoothJoin = true,
                Points = new PointCollection(points.Length * 2),
            };
            for (int i = from + 1; i <= to; i++)
            {
                polyline.Points.Add(points[i].Control);
                polyline.Points.Add(points[i].End);
            }
            polyline.Points.Add(end.Control);
            polyline.Points.Add(end.End);

            return new PathFigure(points[from].End, new PathSegment[] { polyline }, false);
        }
        /// <summary>
        /// A mutable class, so the erase loop can move cut points in place within the array.
        /// </summary>
        class BezierPoint
        {
            public Point Control;
            public Point End;
        }
    }
}
