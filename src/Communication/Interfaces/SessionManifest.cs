/*
 * Plain public fields recording a session's origin: random bytes, first server, creation stamp,
 * client, user agent and type.
 */
namespace Communication.Interfaces
{
    public class SessionManifest : IWebSessionSerializable
    {
        public byte[] UniqueRandom;

        public string ServerLogicalName;

        public byte[] InitialServerIdentifier;

        public string ServerPhysicalAddress;

        public string CreationTimeStamp;

        public string ClientAddress;

        public string UserAgent;

        /// <summary>
        /// Held as a string, not as the SessionType enum.
        /// </summary>
        public string SessionType;
    }
}
