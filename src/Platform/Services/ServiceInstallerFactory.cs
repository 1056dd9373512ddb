namespace Platform.Services
{
    /// <summary>
    /// Gives the service installer plug-in of this platform: a .NET service on Linux is run by
    /// systemd.
    /// </summary>
    public class ServiceInstallerFactory
    {
        public static IServiceInstaller GetServiceInstaller()
        {
            return new SystemdServiceInstaller();
        }
    }
}
