namespace Communication.Interfaces
{
    /// <summary>
    /// Describes a server enlisted with a web server manager.
    /// </summary>
    public class ServerManifest : IWebSessionSerializable
    {
        /// <summary>
        /// LogicalName is the key that IWebServerManager.Select filters on.
        /// </summary>
        public string LogicalName;

        public string PhysicalAddress;

        public string Instance;

        public string SessionSupport;

        /// <summary>
        /// Priority is a double that ranks candidates among servers with the same logical name.
        /// </summary>
        public double Priority;
    }
}
