using System;

namespace DRATAVEL.Data
{
    /// <summary>
    /// Status record of the server software that answers.
    /// </summary>
    public class ServerStatus
    {
        public string ProductName;

        public string SoftwareVersion;

        public bool AcceptsClientCertificates;

        public DateTime Timestamp;
    }
}
