using System;

namespace DRATAVEL.Data
{
    /// <summary>
    /// A registered backup.
    /// </summary>
    public class BackupStatus
    {
        public int BackupID;

        public string BackupLabel;

        public string MediaURI;

        public BackupDisposition Disposition;

        public DateTime Timestamp;
    }
}
