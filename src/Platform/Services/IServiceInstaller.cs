using Platform.Services.Data;

namespace Platform.Services
{
    /// <summary>
    /// Installs, removes, starts, stops and queries a service of the operating system's service
    /// manager.
    /// </summary>
    public interface IServiceInstaller
    {
        /// <summary>
        /// Installs the service to run the given command line and enables it at boot.
        /// </summary>
        void InstallService(string commandline, string servicename, string displayname);

        void UnInstallService(string servicename);

        void StartService(string servicename);

        /// <summary>
        /// Stops the service, waiting at most the given number of seconds.
        /// </summary>
        void StopService(string servicename, int timeoutseconds);

        ServiceStatus QueryStatus(string servicename);
    }
}
