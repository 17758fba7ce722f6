/*
 * Stores a page's drawing elements with undo and redo stacks, and renders, saves and loads them.
 * Each change (adding, removing, clearing) applies itself and pushes an ActionEntry whose Undo and
 * Redo closures reverse or repeat it, and pushing any entry empties the redo stack. Undo and Redo
 * move entries between the two stacks, which are created with a size of 10. Pages are saved as an
 * element array with BinaryFormatter and read back through a binder that maps only listed types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Annotator
{
    public class DrawingPage
    {
        private List<IDrawingElement> _elements;
        internal List<IDrawingElement> Elements { get { return _elements; } }

        private Common.DropOutStack<ActionEntry> _undoList;
        private Common.DropOutStack<ActionEntry> _redoList;

        public DrawingPage() : this(new List<IDrawingElement>())
        {
        }

        private DrawingPage(List<IDrawingElement> elements)
        {
            this._elements = elements;
            this._undoList = new Common.DropOutStack<ActionEntry>(10);
            this._redoList = new Common.DropOutStack<ActionEntry>(10);
        }

        public bool IsEmpty { get { return this.Elements.Count == 0; } }

        public BitmapSource CaptureImage(Brush background, Brush fill)
        {
            // Bounds are the union of every element's bounds; with no elements they stay Empty and
            // no image is made.
            Rect bounds = Rect.Empty;
            foreach (var element in _elements)
            {
                if (bounds == Rect.Empty)
                    bounds = element.GetBounds();
                else
                    bounds.Union(element.GetBounds());
            }
            if (bounds == Rect.Empty)
                return null;

            var visual = new  DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                // Shifting by the bounds' top-left maps it to pixel (0,0), so the image is cropped
                // to the drawing. The background is painted first, then the fill over it, then the
                // elements.
                dc.PushTransform(new TranslateTransform(-bounds.X, -bounds.Y));
                dc.DrawRectangle(background, null, bounds);
                dc.DrawRectangle(fill, null, bounds);
                _elements.ForEach(x => x.Render(dc));
                dc.Pop();
            }

            // At 96 DPI one unit is one pixel; sizes are truncated, so bounds 120.8 wide give a
            // 120-pixel image.
            var result = new RenderTargetBitmap(
                (int)bounds.Width, (int)bounds.Height,
                96d, 96d, // DPI
                PixelFormats.Pbgra32);
            result.Render(visual);
            // Freezing makes the bitmap read-only and usable from other threads.
            result.Freeze();
            return result;
        }

        public void Serialize(FileStream fileStream)
        {
            var formatter = new BinaryFormatter();
            formatter.Serialize(fileStream, _elements.ToArray());
        }

        public static DrawingPage Deserialize(FileStream fileStream)
        {
            // A page file may come from anyone, so only the drawing elements and the values they
            // store may be read from it.
            var formatter = new BinaryFormatter { Binder = new ElementBinder() };
            return new DrawingPage(new List<IDrawingElement>((IDrawingElement[])formatter.Deserialize(fileStream)));
        }

        internal IDrawingElement AddElement(IDrawingElement element)
        {
            _elements.Add(element);
            this.AddUndo(new ActionEntry
            {
                Undo = () => { _elements.Remove(element); },
                Redo = () => { _elements.Add(element); }
            });
            return element;
        }

        internal void RemoveElements(IEnumerable<IDrawingElement> collection)
        {
            // The whole list is saved so undo restores the original order, not just the removed
            // items.
            var saved = _elements.ToList();
            Action remove = () => { foreach (var item in collection) _elements.Remove(item); };
            Action undo = () => { _elements.Clear(); _elements.AddRange(saved); };
            this.AddUndo(new ActionEntry { Undo = undo, Redo = remove });
            remove();
        }

        internal void Clear()
        {
            if (_elements.Count > 0)
            {
                var saved =  _elements.ToList();
                Action remove = () => { _elements.Clear(); };
                Action undo = () => { _elements.Clear(); _elements.AddRange(saved); };
                this.AddUndo(new ActionEntry { Undo = undo, Redo = remove });
                remove();
            }
        }

        /// <summary>
        /// Removes an element that came out empty and drops the top undo entry, which callers
        /// expect to be the one AddElement pushed for it.
        /// </summary>
        internal void Cancel(IDrawingElement element)
        {
            _elements.Remove(element);
            _undoList.Pop();
        }

        internal void Undo()
        {
            if (!_undoList.IsEmpty())
            {
                var entry = _undoList.Pop();
                // The entry moves to the redo stack before it runs, so Redo can replay it.
                _redoList.Push(entry);
                entry.Undo();
            }
        }

        internal void Redo()
        {
            if (!_redoList.IsEmpty())
            {
                var entry = _redoList.Pop();
                _undoList.Push(entry);
                entry.Redo();
            }
        }

        internal IDrawingElement HitTest(Point location)
        {
            // Scans from the end, so the topmost painted element wins.
            for (int i = _elements.Count - 1; i >= 0; i--)
                if (_elements[i].HitTest(location))
                    return _elements[i];
            return null;
        }

        internal void AddUndo(ActionEntry action)
        {
            if (action != null)
                _undoList.Push(action);
            // Any new action clears redo history, even when no entry is given.
            _redoList.Clear();
        }

        class ElementBinder : SerializationBinder
        {
            static readonly Type[] Allowed =
            {
                typeof(IDrawingElement), typeof(BezierStroke), typeof(CurveStroke), typeof(RectangleShape),
                typeof(FilledRectangleShape), typeof(EllipseShape), typeof(FilledEllipseShape), typeof(LineShape),
                typeof(ArrowShape), typeof(TextElement), typeof(ImageElement), typeof(VideoElement),
                typeof(Point), typeof(Rect), typeof(Uri),
            };

            /// <summary>
            /// Matches the requested type by full name and by simple assembly name, ignoring
            /// version, culture and key; any type not in Allowed makes deserialization fail with
            /// SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                string assembly = new AssemblyName(assemblyName).Name;
                var type = Allowed.FirstOrDefault(x => x.FullName == typeName && x.Assembly.GetName().Name == assembly);
                if (type == null)
                    throw new SerializationException("Unexpected type in page file: " + typeName);
                return type;
            }
        }
    }
}
