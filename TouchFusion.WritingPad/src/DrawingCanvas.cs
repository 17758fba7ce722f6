using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TouchFusion.WritingPad
{
    /// <summary>
    /// A canvas placed on a page that pans and zooms by touch manipulation through its
    /// MatrixTransform render transform. Subclasses bound the zoom in CoerceScale and follow the
    /// transform in OnRenderTransformChanged.
    /// </summary>
    public class DrawingCanvas : Canvas, IDisposable
    {
        public DrawingCanvas(Point origin, Size size)
        {
            InkCanvas.SetLeft(this, origin.X);
            InkCanvas.SetTop(this, origin.Y);
            Width = size.Width;
            Height = size.Height;
            RenderTransform = new MatrixTransform();
            IsManipulationEnabled = true;
            ContextMenu = new ContextMenu();
        }

        /// <summary>
        /// Takes the canvas off its page.
        /// </summary>
        public virtual void Dispose()
        {
            (Parent as InkCanvas)?.Children.Remove(this);
        }

        public virtual double RelativeScale()
        {
            return DrawingElement.GetTransformScale(RenderTransform.Value);
        }

        /// <summary>
        /// The zoom factor to apply to the matrix instead of the one asked for.
        /// </summary>
        protected virtual double CoerceScale(Matrix matrix, double scale)
        {
            return scale;
        }

        protected virtual void OnRenderTransformChanged(Transform transform)
        {
        }

        /// <summary>
        /// Zooms by the factor about a point in canvas coordinates.
        /// </summary>
        protected void Zoom(double factor, Point center)
        {
            Matrix matrix = RenderTransform.Value;
            double scale = CoerceScale(matrix, factor);
            matrix.ScaleAtPrepend(scale, scale, center.X, center.Y);
            ResetTransform(new MatrixTransform(matrix));
        }

        protected void ResetTransform(Transform transform)
        {
            RenderTransform = transform;
            OnRenderTransformChanged(transform);
        }

        /// <summary>
        /// Draws the canvas content without its transform, also outside the render pass.
        /// </summary>
        protected void RenderCore(DrawingContext drawingContext)
        {
            OnRender(drawingContext);
        }

        /// <summary>
        /// Pans by the translation and zooms uniformly about the manipulation origin, which is
        /// given in the manipulation container (the parent).
        /// </summary>
        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            Matrix matrix = RenderTransform.Value;
            double scale = CoerceScale(matrix, e.DeltaManipulation.Scale.X);
            Vector offset = VisualTreeHelper.GetOffset(this);
            matrix.ScaleAt(scale, scale, e.ManipulationOrigin.X - offset.X, e.ManipulationOrigin.Y - offset.Y);
            matrix.Translate(e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y);
            ResetTransform(new MatrixTransform(matrix));
            e.Handled = true;
        }
    }

    public static class DrawingElement
    {
        /// <summary>
        /// The uniform scale of a matrix: the length the matrix gives a unit vector.
        /// </summary>
        public static double GetTransformScale(Matrix matrix)
        {
            return Math.Sqrt(matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12);
        }
    }
}
