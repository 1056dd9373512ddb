/*
 * Keeps attachment parameters free of duplicates while preserving the order in which each distinct
 * item was first added. A hash set decides membership, and a parallel list records order.
 * Enumeration therefore follows first-insertion order, and repeated items are dropped silently.
 */
using System.Collections;
using System.Collections.Generic;
using DRATAVEL.Data;

namespace BRIVOTEC.Consensus.Data
{
    class AttachmentCollection : IEnumerable<AttachParameters>
    {
        private readonly HashSet<AttachParameters> _set = new HashSet<AttachParameters>();
        private readonly List<AttachParameters> _list = new List<AttachParameters>();

        #region Public properties
        public int Count => _set.Count;
        #endregion

        #region Constructors
        public AttachmentCollection()
        {
        }

        public AttachmentCollection(IEnumerable<AttachParameters> radicals)
        {
            AddRange(radicals);
        }
        #endregion

        #region Public methods
        public void Add(AttachParameters radical)
        {
            // The list is appended only when the set reports a new item, which keeps both the same
            // size, so Count can read the set.
            if (_set.Add(radical))
                _list.Add(radical);
        }

        public void AddRange(IEnumerable<AttachParameters> radicals)
        {
            // to avoid exception on NULL collection
            foreach (var r in radicals ?? new AttachParameters[] { })
                Add(r);
        }

        public void Clear()
        {
            // Both must be cleared together, or a stale set would reject later Adds that the list
            // no longer holds.
            _list.Clear();
            _set.Clear();
        }

        /// <summary>
        /// Enumerates the list, not the set, to yield items in first-insertion order.
        /// </summary>
        public IEnumerator<AttachParameters> GetEnumerator()
            => _list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => _list.GetEnumerator();

        #endregion
    }
}
