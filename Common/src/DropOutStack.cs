/*
 * A fixed-size ring buffer used as a stack. Push writes at _top and advances it modulo capacity,
 * so once full it overwrites the oldest entry. _count stops at capacity, so Pop returns at most
 * the newest capacity items.
 */
namespace Common
{
    /// <summary>
    /// A stack of fixed capacity: when full, a push drops the oldest entry.
    /// </summary>
    public class DropOutStack<T>
    {
        private readonly T[] _items;
        private int _top;
        private int _count;

        public DropOutStack(int capacity)
        {
            _items = new T[capacity];
        }

        public void Push(T item)
        {
            _items[_top] = item;
            _top = (_top + 1) % _items.Length;
            if (_count < _items.Length)
                _count++;
        }

        /// <summary>
        /// Returns default(T) when empty.
        /// </summary>
        public T Pop()
        {
            if (_count == 0)
                return default(T);
            // Adding the length keeps the index non-negative: with capacity 3 and _top 0, (0 - 1 +
            // 3) % 3 = 2.
            _top = (_top - 1 + _items.Length) % _items.Length;
            _count--;
            T item = _items[_top];
            _items[_top] = default(T);
            return item;
        }

        public bool IsEmpty()
        {
            return _count == 0;
        }

        public void Clear()
        {
            System.Array.Clear(_items, 0, _items.Length);
            _top = 0;
            _count = 0;
        }
    }
}
