using System;
using System.Collections.Generic;

namespace DORLERIA.Changes
{
    public delegate void ChangeSetFilterHandler(Object sender, ChangeSetFilterArgs e);

    /// <summary>
    /// One step of a ChangeFiltration: setting Change to null drops it, DisableRecurse leaves it out.
    /// </summary>
    public class ChangeSetFilterArgs : EventArgs
    {
        public ChangeSet ChangeSet;

        public Change Change;

        public IEnumerable<String> Path;

        /// <summary>
        /// The changes that contain Change, the nearest first.
        /// </summary>
        public IEnumerable<Change> Ancestors;

        public Boolean DisableRecurse;
    }
}
