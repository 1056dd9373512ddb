using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using DRATAVEL.Replication.Data;

namespace DRATAVEL.Replication
{
    /// <summary>
    /// A backup file of a repository's storage, written and read frame by frame.
    /// </summary>
    public interface IStorageBackupFile : IDisposable
    {
        string FileName { get; }

        ReplicationHeader Header { get; }

        bool IsAvailable { get; }

        DateTime LastRTS { get; }

        IEnumerable<IReplicationFrame> Frames { get; }

        Task Open(string filename);

        Task Write(ReplicationReadResult records);

        Task Close();

        Task<ReplicationWriteParameters> GetRecords(ReplicationReadParameters p = null);
    }
}
