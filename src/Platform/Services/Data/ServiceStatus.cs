namespace Platform.Services.Data
{
    /// <summary>
    /// The state of a service as its service manager reports it.
    /// </summary>
    public class ServiceStatus
    {
        public bool IsInstalled { get; set; }

        public bool IsRunning { get; set; }
    }
}
