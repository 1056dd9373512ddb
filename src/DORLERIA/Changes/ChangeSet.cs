using Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Changes
{
    /// <summary>
    /// A set of changes with its header: identifier, time, author and where it came from. The
    /// changes are the top-level elements of the tree.
    /// </summary>
    public class ChangeSet : IChangeContainer
    {
        private readonly List<Change> _elements = new List<Change>();

        public String ID { get; set; }

        public DateTime? ChangeTime { get; set; }

        public Object Author { get; set; }

        public Boolean IsSnapshot { get; set; }

        /// <summary>
        /// True for a change set that the synchronizer aggregated from several.
        /// </summary>
        public Boolean IsAggregate { get; set; }

        /// <summary>
        /// True for a change set that the synchronizer may aggregate with the ones that follow.
        /// </summary>
        public Boolean AllowAggregate { get; set; }

        /// <summary>
        /// The repository whose streams the contents refer to.
        /// </summary>
        public Object Repository { get; set; }

        /// <summary>
        /// The namespace or synchronizer the set was read from.
        /// </summary>
        public Object Source { get; set; }

        public Object Origin { get; set; }

        /// <summary>
        /// The database's identifier of the collection the change set is written to.
        /// </summary>
        public Int32 CollectionID { get; set; }

        /// <summary>
        /// The database's row of the change set once it is written.
        /// </summary>
        public Object UserContext { get; set; }

        public IEnumerable<String> BindingSource { get; set; }

        public IEnumerable<Change> Elements => _elements;

        public Boolean IsFrozen { get; private set; }

        public void AddElement(Change child)
        {
            _elements.Add(child ?? throw new ArgumentNullException("child"));
        }

        public Boolean RemoveElement(Change child)
        {
            return _elements.Remove(child);
        }

        /// <summary>
        /// Freezing is one-way and freezes every element; the set's own list stays open, as callers add
        /// to and remove from the sets they read. The change set itself is returned.
        /// </summary>
        public ChangeSet Freeze()
        {
            IsFrozen = true;
            _elements.ForEach(e => e.Freeze());
            return this;
        }

        public ChangeSet WithID(String id)
        {
            this.ID = id;
            return this;
        }

        /// <summary>
        /// A new identifier of 20 random bytes in base 32.
        /// </summary>
        public ChangeSet WithRandomID()
        {
            var id = new Byte[20];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(id);
            }
            return this.WithID(Base32Encoding.GetString(id));
        }

        public ChangeSet WithChangeTime(DateTime? changetime)
        {
            this.ChangeTime = changetime;
            return this;
        }

        public ChangeSet WithAuthor(Object author)
        {
            this.Author = author;
            return this;
        }

        public ChangeSet WithElement(Change change)
        {
            this.AddElement(change);
            return this;
        }

        public ChangeSet WithElements(IEnumerable<Change> changes)
        {
            foreach (var c in changes ?? Enumerable.Empty<Change>())
            {
                this.AddElement(c);
            }
            return this;
        }

        public ChangeSet WithElementsOf(ChangeSet other) => this.WithElements(other?.Elements);

        public Boolean IsEmpty => _elements.Count == 0;

        public ChangeSet WithChangeTimeRightNow() => this.WithChangeTime(DateTime.UtcNow);

        public ChangeSet WithRepository(Object repository)
        {
            this.Repository = repository;
            return this;
        }

        public ChangeSet WithSource(Object source)
        {
            this.Source = source;
            return this;
        }

        /// <summary>
        /// Removes the elements of the same name before adding the new one.
        /// </summary>
        public void ReplaceElement(Change change)
        {
            _elements.RemoveAll(e => e.Name == change.Name);
            this.AddElement(change);
        }

        /// <summary>
        /// Copies of the elements down to depth levels of children.
        /// </summary>
        public IEnumerable<Change> CloneElements(Int32 depth) => _elements.Select(e => e.Clone(depth)).ToList();

        /// <summary>
        /// A copy of the header with copies of all elements, not frozen.
        /// </summary>
        public ChangeSet Clone() => this.CloneHeader().WithElements(this.CloneElements(Int32.MaxValue));

        /// <summary>
        /// A copy of the header without elements.
        /// </summary>
        public ChangeSet CloneHeader()
        {
            return new ChangeSet()
            {
                ID = ID, ChangeTime = ChangeTime, Author = Author, IsSnapshot = IsSnapshot, IsAggregate = IsAggregate, AllowAggregate = AllowAggregate,
                Repository = Repository, Source = Source, Origin = Origin, UserContext = UserContext, BindingSource = BindingSource
            };
        }
    }
}
