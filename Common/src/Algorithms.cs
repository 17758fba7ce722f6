using System.Windows;

namespace Common
{
    public static class Algorithms
    {
        /// <summary>
        /// True when any part of the segment a-b lies in or crosses r.
        /// </summary>
        public static bool LineIntersectsWithRect(Point a, Point b, Rect r)
        {
            double t0, t1;
            return Clip(a, b, r, out t0, out t1);
        }

        /// <summary>
        /// Where the segment from the outside point toward the other point enters r; the outside
        /// point itself when it is already in r or the segment misses r.
        /// </summary>
        public static Point FindIntersection(Point outside, Point other, Rect r)
        {
            double t0, t1;
            if (!Clip(outside, other, r, out t0, out t1))
                return outside;
            return outside + (other - outside) * t0;
        }

        // Liang-Barsky: narrows [t0, t1] along a + t (b - a) to the part inside r.
        private static bool Clip(Point a, Point b, Rect r, out double t0, out double t1)
        {
            t0 = 0;
            t1 = 1;
            if (r.IsEmpty)
                return false;
            double dx = b.X - a.X, dy = b.Y - a.Y;
            return ClipEdge(-dx, a.X - r.Left, ref t0, ref t1) && ClipEdge(dx, r.Right - a.X, ref t0, ref t1)
                && ClipEdge(-dy, a.Y - r.Top, ref t0, ref t1) && ClipEdge(dy, r.Bottom - a.Y, ref t0, ref t1);
        }

        private static bool ClipEdge(double p, double q, ref double t0, ref double t1)
        {
            if (p == 0)
                return q >= 0;
            double t = q / p;
            if (p < 0)
            {
                if (t > t1) return false;
                if (t > t0) t0 = t;
            }
            else
            {
                if (t < t0) return false;
                if (t < t1) t1 = t;
            }
            return true;
        }
    }
}
