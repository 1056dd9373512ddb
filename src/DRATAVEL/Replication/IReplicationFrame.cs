using System;

using DRATAVEL.Replication.Data;

namespace DRATAVEL.Replication
{
    /// <summary>
    /// One frame of a backup: the records of one replication read, from Header to Trailer.
    /// </summary>
    public interface IReplicationFrame
    {
        string Origin { get; }

        ReplicationHeader Header { get; }

        DateTime AfterRTS { get; }

        DateTime LastRTS { get; }

        ReplicationTrailer Trailer { get; }

        object[] HeaderRecords { get; }
    }
}
