using System;
using System.Collections.Generic;

namespace DORLERIA.Changes
{
    /// <summary>
    /// A change set or a change: a node that holds child changes.
    /// </summary>
    public interface IChangeContainer
    {
        IEnumerable<Change> Elements { get; }

        IEnumerable<String> BindingSource { get; set; }

        void AddElement(Change child);
    }
}
