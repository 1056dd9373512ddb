/*
 * Describes one mount-table entry: which collection is mounted at which path, for which user, in
 * which mode and state, and on which machine. It also carries any error text, the first mount time
 * and display data.
 */
using Security.Context;
using System;
using System.Collections.Generic;

namespace DORLERIA.Collections.Data 
{ 
    public class MountTableRecord
    {
        public String CollectionURI;
        public String MountPath;
        public List<String> Repositories;
        public String UserName;
        public Int32 Sequence;
        public String ManifestKind;
        public MountMode MountMode;
        public MountState MountState;
        public String MachineName;
        public String ErrorMessage;
        public DateTime FirstMounted;
        public String DisplayName;
        public String Description;
        public String ActorUserName;

        public MountTableRecord()
        {
        }

        /// <summary>
        /// Shallow copy, so the original and the clone share one Repositories list.
        /// </summary>
        public MountTableRecord Clone() => (MountTableRecord) this.MemberwiseClone();
    }
}
