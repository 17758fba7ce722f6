using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Annotator
{
    /// <summary>
    /// Represents a drawing element, such as a point, line, stroke or shape.
    /// </summary>
    interface IDrawingElement
    {
        /// <summary>
        /// Renders background of the drawing.
        /// </summary>
        void Render(DrawingContext dc);
        /// <summary>
        /// Whether the drawing is a frozon item that can't be moved or erased.
        /// </summary>
        bool IsFrozon();

        /// <summary>
        /// Starts a new drawing at the given location.
        /// </summary>
        void BeginDrawing(Point location);
        /// <summary>
        /// Adds next location while drawing.
        /// </summary>
        /// <param name="location">Current location of mouse</param>
        /// <returns>Whether this action represents a significant change to drawing.</returns>
        bool ContinueDrawing(Point location);
        /// <summary>
        /// Ends the drawing; callers can then use IsEmpty to find a drawing with nothing visible.
        /// </summary>
        void EndDrawing(Point location);

        /// <summary>
        /// Begins moving the drawing element.
        /// </summary>
        /// <returns>The instance being moved.</returns>
        IDrawingElement BeginMove();
        /// <summary>
        /// Changes the position of the drawing.
        /// </summary>
        /// <param name="delta">Delta vector of current position with begin position.</param>
        void ContinueMove(Vector delta);
        /// <summary>
        /// Ends a move started by BeginMove; the offsets passed to ContinueMove are measured from
        /// the starting position, not from the previous call.
        /// </summary>
        void EndMove();

        /// <summary>
        /// Erases the shapes inside cutout.
        /// </summary>
        /// <param name="cutout">The rectangle area to be erased.</param>
        /// <returns>List of drawing elements exist in given cutout area. 
        /// Empty list if no element is found.
        /// Null if the cutout area is smaller to remove any existing element completely.
        /// In such case this element should be removed but not be replaced.</returns>
        List<IDrawingElement> Erase(Rect cutout);

        /// <summary>
        /// Tests whether the shape contains the given point.
        /// </summary>
        bool HitTest(Point location);

        /// <summary>
        /// Tests whether the shape intersects with the given path.
        /// </summary>
        bool IntersectWith(Geometry lasso, out Rect bounds);

        /// <summary>
        /// Tests whether the drawing has no visible parts.
        /// </summary>
        bool IsEmpty();

        /// <summary>
        /// Gets bounds of the item.
        /// </summary>
        Rect GetBounds();
    }
}
