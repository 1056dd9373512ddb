using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using DORLERIA;

using DRATAVEL.Network.Abstract;

namespace DRATAVEL.Replication
{
    /// <summary>
    /// Copies a repository's database into a backup file and back.
    /// </summary>
    public static class BackupOperations
    {
        /// <summary>
        /// Appends the records written since the file's last frame.
        /// </summary>
        public static async Task Backup(Func<IDbConnection> connectionfactory, IStorageBackupFile bup, ReplicationReadParameters parameters = null)
        {
            parameters = parameters ?? new ReplicationReadParameters();
            parameters.RTSAfter = (parameters.RTSAfter == default) ? bup.LastRTS : parameters.RTSAfter;

            var records = new CUBE4456ReplicationReader(connectionfactory).ReplicationRead(parameters);

            await bup.Write(records);
        }

        /// <summary>
        /// Writes all records of the file into the database; certificates go through the
        /// certificate manager's cache.
        /// </summary>
        public static async Task Restore(Func<IDbConnection> connectionfactory, IStorageBackupFile bup, IClientCertificateManager ccm)
        {
            var records = await bup.GetRecords(null);

            var writer = new CUBE4456ReplicationWriter(connectionfactory);
            writer.CertificateCache = ccm;
            writer.Write(records);
        }

        /// <summary>
        /// Stores content read from a backup; its key must be the one the backup names.
        /// </summary>
        public static Task<byte[]> ImportContent(IStreamRepository lsr, byte[] contentkey, Stream content)
        {
            var stored = lsr.Put(content, null);

            if (!stored.SequenceEqual(contentkey))
            {
                throw new InvalidDataException("E4715-10: CUBE backup content key mismatch.");
            }

            return Task.FromResult(stored);
        }
    }
}
