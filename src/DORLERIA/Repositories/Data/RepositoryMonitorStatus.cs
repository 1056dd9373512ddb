using System;
using DORLERIA.Manifest;

namespace DORLERIA.Repositories.Data
{
    /// <summary>
    /// Carriers setting values and status values for the monitor thread
    /// </summary>
    public class RepositoryMonitorStatus
    {
        public string DisplayName;
        public string HostName;     // monitor specific
        public string Location;

        public RepositorySessionStatus Session;

        public IPublicationManifest Manifest;

        public RepositoryManifestStatus ManifestStatus;

        public Exception ManifestError;

        public Exception ConnectError;

        public RepositorySettings Settings;

        public bool CommunicationFailed;

        /// <summary>
        /// Returns true if the session allows write access.
        /// </summary>
        /// <returns></returns>
        public bool CanWrite()
        {
            // The comparison ignores case. A null session or a null access string means no write
            // access.
            switch (Session?.GeneralAccess?.ToLower())
            {
                case "write":
                case "owner":
                    return true;
                default:
                    return false;
            }
        }
    }
}
