using System.Collections;
using System.Collections.Generic;

namespace Common.Collections
{
    /// <summary>
    /// A set that keeps its items in the order they were first added. Adding an item that is
    /// already present leaves the set and its order as they are.
    /// </summary>
    /// <typeparam name="T">Item type.</typeparam>
    public class OrderedSet<T> : ICollection<T>, IReadOnlyList<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly HashSet<T> _set;

        public OrderedSet() : this((IEqualityComparer<T>)null)
        {
        }

        public OrderedSet(IEqualityComparer<T> comparer)
        {
            _set = new HashSet<T>(comparer ?? EqualityComparer<T>.Default);
        }

        public OrderedSet(IEnumerable<T> items) : this()
        {
            AddRange(items);
        }

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public T this[int index] => _items[index];

        /// <summary>
        /// Appends the item unless it is already present.
        /// </summary>
        /// <returns>True if the item was added, false if it was present.</returns>
        public bool Add(T item)
        {
            if (!_set.Add(item))
                return false;
            _items.Add(item);
            return true;
        }

        void ICollection<T>.Add(T item) => Add(item);

        /// <summary>
        /// Removes and returns the first item.
        /// </summary>
        public T RemoveFirst()
        {
            var item = _items[0];
            Remove(item);
            return item;
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }

        public bool Remove(T item)
        {
            if (!_set.Remove(item))
                return false;
            var comparer = _set.Comparer;
            _items.RemoveAt(_items.FindIndex(i => comparer.Equals(i, item)));
            return true;
        }

        /// <summary>
        /// Removes every item that matches, keeping the order of the rest.
        /// </summary>
        /// <returns>The number of items removed.</returns>
        public int RemoveWhere(System.Predicate<T> match)
        {
            _set.RemoveWhere(match);
            return _items.RemoveAll(match);
        }

        public void Clear()
        {
            _set.Clear();
            _items.Clear();
        }

        public bool Contains(T item) => _set.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
