using System;

namespace Annotator
{
    /// <summary>
    /// One undoable step of a drawing page: Undo reverts it, Redo applies it again.
    /// </summary>
    class ActionEntry
    {
        public Action Undo { get; set; }
        public Action Redo { get; set; }
    }
}
