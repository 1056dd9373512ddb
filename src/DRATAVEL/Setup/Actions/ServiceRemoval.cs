/*
 * Two steps act on the service named by P.ServiceName. ServiceRemoval stops the service if it is
 * running and then uninstalls it if it is installed, while ServiceStop only stops a running
 * service. Both query the status once before acting and pass 20 to StopService.
 */
#region -- using --

using System.Threading.Tasks;

using DRATAVEL.Configuration;
using DRATAVEL.Setup.Abstract;

using Platform.Services;
using Platform.Services.Data;

#endregion

namespace DRATAVEL.Setup.Actions
{
    internal class ServiceRemoval : ConfiguratorAction
    {
        protected override Task ExecuteOverride()
        {
            string name = P.ServiceName;

            IServiceInstaller installer
            = ServiceInstallerFactory.GetServiceInstaller();
            ServiceStatus status
            = installer.QueryStatus( name );

            // Stopping comes before uninstalling, and both decisions rest on the one status
            // queried above.
            if( status.IsRunning )
                installer.StopService( name, 20 );
            if( status.IsInstalled )
                installer.UnInstallService( name );

            return Task.FromResult(0);
        }
    }

    internal class ServiceStop : ConfiguratorAction
    {
        protected override Task ExecuteOverride()
        {
            string name = P.ServiceName;

            IServiceInstaller installer
            = ServiceInstallerFactory.GetServiceInstaller();
            ServiceStatus status
            = installer.QueryStatus( name );

            if( status.IsRunning )
                installer.StopService( name, 20 );

            return Task.FromResult(0);
        }
    }
}
