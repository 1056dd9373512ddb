/*
 * Groups synchronizers under a host at one name path; Start, Stop, Validate and Push act on the
 * group. The namespace code treats an empty Path as the root.
 */
namespace DORLERIA.Interfaces
{
    using DORLERIA.Changes;
    using System;
    using System.Collections.Generic;

    public interface ISynchronizerCollection
    {
        ISynchronizerHost Host { get; }
        String[] Path { get; }
        IEnumerable<ISynchronizer> Synchronizers { get; }
        void Add(ISynchronizer synchronizer);
        void Start();
        void Stop();
        void Validate();
        void Push(ChangeSet cset);
    }
}
