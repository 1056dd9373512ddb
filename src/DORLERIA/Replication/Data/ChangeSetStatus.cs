using DORLERIA.Streams.Data;
using System;

namespace DORLERIA.Replication.Data
{
    /// <summary>
    /// Replication state of one change set as seen by the receiver.
    /// </summary>
    public class ChangeSetStatus
    {
        // replication info:  
        public string ChangeSetIdentifier; // version identifier [same as the one published by the publishing organization]

        public DateTime ChangeSetTime; // timestamp - EXACT SAME as the one published by the publishing organization.

        // authorship:
        public string Author;
    }
}
