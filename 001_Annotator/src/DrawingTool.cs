/*
 * Pointer tools that share the ITool gesture cycle. BeginDrawing is called on press,
 * ContinueDrawing on each move (it reports whether anything changed), and EndDrawing on release.
 * DrawingTool forwards the gesture to one new element and hands that element back at the end.
 * Eraser, move and lasso tools instead edit the caller's element list in place and return null.
 * The two undoable tools then build an ActionEntry whose Undo and Redo delegates put the list back
 * into its before or after state, so one tool instance covers one undo step.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Annotator
{
    /// <summary>
    /// Placeholder tool that ignores every gesture, never reports a change and produces no element.
    /// </summary>
    internal class NullTool : ITool
    {
        public void BeginDrawing(Point position)
        { }

        public bool ContinueDrawing(Point position)
        {
            return false;
        }

        public IDrawingElement EndDrawing(Point position)
        {
            return null;
        }
    }

    /// <summary>
    /// Lets one element draw itself for the whole gesture. The element is returned from EndDrawing
    /// so that the caller can keep it.
    /// </summary>
    internal class DrawingTool : ITool
    {
        private IDrawingElement _element;

        public DrawingTool(IDrawingElement element)
        {
            _element = element;
        }

        public void BeginDrawing(Point position)
        {
            _element.BeginDrawing(position);
        }

        public bool ContinueDrawing(Point position)
        {
            return _element.ContinueDrawing(position);
        }

        public IDrawingElement EndDrawing(Point position)
        {
            _element.EndDrawing(position);
            return _element;
        }
    }

    /// <summary>
    /// Tool whose gesture edits existing elements. GetUndoAction is meant to be called after
    /// EndDrawing and returns null when nothing changed.
    /// </summary>
    internal abstract class UndoableTool : ITool
    {
        public abstract void BeginDrawing(Point position);

        public abstract bool ContinueDrawing(Point position);

        public abstract IDrawingElement EndDrawing(Point position);

        public abstract ActionEntry GetUndoAction();
    }

    internal class EraseTool : UndoableTool
    {
        public const int EraserWidth = 40;
        public const int EraserHeight = 55;

        private readonly List<IDrawingElement> _elements;
        private bool _byPoints;
        private List<IDrawingElement> _original;
        private bool _modified;

        /// <summary>
        /// The list is shared with the caller and changed in place. _original is a copy of its
        /// contents taken now, so the tool must be created at the start of the gesture for Undo to
        /// restore the state before erasing.
        /// </summary>
        public EraseTool(List<IDrawingElement> elements, bool byPoints)
        {
            _elements = elements;
            _byPoints = byPoints;
            _original = elements.ToList();
            _modified = false;
        }

        public override void BeginDrawing(Point position)
        { }

        public override bool ContinueDrawing(Point position)
        {
            bool modified = false;
            // The eraser rectangle is roughly centred on the pointer. For example, at (100,100) it
            // spans from (80,73) to (120,128).
            Rect cutout = new Rect(position.X - 20, position.Y - 27, EraserWidth, EraserHeight);
            // Iterates over a copy because matching elements are removed from and inserted into
            // _elements inside the loop.
            foreach (var element in _elements.ToArray())
            {
                // Strokes are cut point by point when _byPoints is set. Every other element erases
                // as a whole. A null result means the element was untouched, and a list (possibly
                // empty) is what replaces it.
                List<IDrawingElement> newElements = _byPoints && element is CommonStroke ? ((CommonStroke)element).EraseByPoints(cutout) : element.Erase(cutout);
                if (newElements != null)
                {
                    // Replacements go in at the old index so the stacking order of the remaining
                    // pieces is kept.
                    var index = _elements.IndexOf(element);
                    _elements.Remove(element);
                    _elements.InsertRange(index, newElements);
                    modified = true;
                    _modified = true;
                }
            }

            return modified;
        }

        public override IDrawingElement EndDrawing(Point position)
        {
            return null;
        }

        /// <summary>
        /// Redo's state is captured when this is called, not when the gesture ends. Both delegates
        /// refill the same list object, so holders of that list see the change. Returns null if no
        /// ContinueDrawing call erased anything.
        /// </summary>
        public override ActionEntry GetUndoAction()
        {
            if (_modified)
            {
                List<IDrawingElement> currentElements = _elements.ToList();
                return new ActionEntry()
                {
                    Undo = delegate()
                    {
                        _elements.Clear();
                        _elements.AddRange(_original);
                    },
                    Redo = delegate()
                    {
                        _elements.Clear();
                        _elements.AddRange(currentElements);
                    }
                };
            }

            return null;
        }
    }

    internal class MoveTool : UndoableTool
    {
        private readonly List<IDrawingElement> _elements;
        private Selection _selection;
        private Point _previous;
        private bool _moved;
        private List<IDrawingElement[]> _undoPairs;

        public MoveTool(List<IDrawingElement> elements, Selection selection)
        {
            _elements = elements;
            _selection = selection;
        }

        public override void BeginDrawing(Point position)
        {
            _previous = position;
            _moved = false;
        }

        /// <summary>
        /// Identical positions are ignored, so a press and release without movement leaves the
        /// elements, the selection and the undo history untouched.
        /// </summary>
        public override bool ContinueDrawing(Point position)
        {
            if (position != _previous)
            {
                // On the first real move, each selected element is swapped in the list for the
                // copy from BeginMove. The selection then points at the copies, and the decoration
                // is copied as well. Only the copies are shifted, so the originals stay intact,
                // and Undo swaps them back.
                if (_undoPairs == null)
                {
                    _undoPairs = new List<IDrawingElement[]>(_selection.Items.Count);
                    foreach (var element in _selection.Items)
                    {
                        IDrawingElement[] pair = new[] { element, element.BeginMove() };
                        _undoPairs.Add(pair);
                        Swap(pair[0], pair[1]);
                    }
                    _selection.Items.Clear();
                    _selection.Items.AddRange(_undoPairs.Select(x => x[1]));
                    if (_selection.Decorate != null)
                    {
                        _selection.Decorate = _selection.Decorate.BeginMove();
                    }
                }

                // Each step moves by the difference from the previous position, not from the press
                // point, so offsets add up along the drag.
                foreach (var element in _selection.Items)
                {
                    element.ContinueMove(position - _previous);
                }
                if (_selection.Decorate != null)
                {
                    _selection.Decorate.ContinueMove(position - _previous);
                }
                _selection.Offset(position - _previous);
                _previous = position;
                _moved = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ends the move on the copies and decoration only if they were actually moved in this
        /// gesture.
        /// </summary>
        public override IDrawingElement EndDrawing(Point position)
        {
            if (_moved)
            {
                foreach (var element in _selection.Items)
                {
                    element.EndMove();
                }
                if (_selection.Decorate != null)
                {
                    _selection.Decorate.EndMove();
                }
            }

            return null;
        }

        public override ActionEntry GetUndoAction()
        {
            if (!_moved)
            {
                return null;
            }

            return new ActionEntry()
            {
                Undo = delegate()
                {
                    foreach (IDrawingElement[] pair in _undoPairs)
                    {
                        Swap(pair[1], pair[0]);
                    }
                },
                Redo = delegate()
                {
                    foreach (IDrawingElement[] pair in _undoPairs)
                    {
                        Swap(pair[0], pair[1]);
                    }
                }
            };
        }

        /// <summary>
        /// Replaces e1 at its own index, keeping the stacking order. e1 must still be in the list,
        /// since IndexOf returns -1 otherwise and the indexer then throws.
        /// </summary>
        private void Swap(IDrawingElement e1, IDrawingElement e2)
        {
            _elements[_elements.IndexOf(e1)] = e2;
        }
    }

    internal class LassoTool : ITool
    {
        private Action<Selection> _setSelection;
        private readonly List<IDrawingElement> _elements;
        private CurveStroke _lasso;

        public LassoTool(List<IDrawingElement> elements, Action<Selection> setSelection)
        {
            _elements = elements;
            _setSelection = setSelection;
        }

        /// <summary>
        /// The lasso is a dashed gray stroke that is added to the element list while the gesture
        /// lasts, so it is drawn with the rest.
        /// </summary>
        public void BeginDrawing(Point position)
        {
            Pen pen = new Pen(Brushes.DimGray, 3.0) { DashStyle = DashStyles.Dash };
            pen.Freeze();
            _lasso = new CurveStroke(pen);
            _elements.Add(_lasso);
            _lasso.BeginDrawing(position);
        }

        public bool ContinueDrawing(Point position)
        {
            return _lasso.ContinueDrawing(position);
        }

        public IDrawingElement EndDrawing(Point position)
        {
            // The lasso is taken out before testing, so it can never select itself.
            _elements.Remove(_lasso);

            PathGeometry region = _lasso.GetRegion();
            // Starts empty so that the first Union takes the element's bounds unchanged.
            Rect bounds = Rect.Empty;
            List<IDrawingElement> selectedItems = new List<IDrawingElement>();
            foreach (var element in _elements)
            {
                Rect elementBounds;
                if (element.IntersectWith(region, out elementBounds))
                {
                    bounds.Union(elementBounds);
                    selectedItems.Add(element);
                }
            }

            // If nothing is hit, the bounds stay empty and setSelection is never called. Otherwise
            // the frame grows by 10 on each side. For example, (10,10) with size 50x30 becomes
            // (0,0) with size 70x50, and this frame serves as both the dashed decoration and the
            // selection region.
            if (!bounds.IsEmpty)
            {
                bounds.Inflate(10, 10);
                Pen pen = new Pen(Brushes.DimGray, 2.0) { DashStyle = DashStyles.Dash };
                pen.Freeze();
                _setSelection.Invoke(new Selection() { Decorate = new SelectionShape(pen, bounds), Items = selectedItems, Region = bounds });
            }

            return null;
        }
    }
}
