using System;

namespace DRATAVEL.Data
{
    /// <summary>
    /// A backup to set up.
    /// </summary>
    public class BackupParameters
    {
        public DateTime Timestamp;

        public string BackupLabel;

        public string MediaURI;

        public BackupDisposition Disposition;
    }
}
