using System.Windows;

namespace Annotator
{
    /// <summary>
    /// Represents a tool that can be used to draw shapes.
    /// </summary>
    interface ITool
    {
        /// <summary>
        /// Drawing calls come in order: BeginDrawing, any number of ContinueDrawing calls, then
        /// EndDrawing.
        /// </summary>
        void BeginDrawing(Point position);
        bool ContinueDrawing(Point position);
        /// <summary>
        /// Returns the element produced by this drawing.
        /// </summary>
        IDrawingElement EndDrawing(Point position);
    }
}
