/*
 * Installs and starts the repository service as the constructor flags ask, then polls its status
 * until it runs or ServiceStartTimeout seconds pass. Installation passes the working directory,
 * the configuration file name and a display name that defaults to "CUBE Repository " plus the
 * repository name. Any failure, the timeout included, is rethrown as E5004-10 with the original as
 * inner exception.
 */
#region -- using --

using System;
using System.Diagnostics;
using System.Threading.Tasks;

using DRATAVEL.Configuration;
using DRATAVEL.Setup.Abstract;

using Platform;
using Platform.Services;
using Platform.Services.Data;

#endregion

namespace DRATAVEL.Setup.Actions
{
    internal class ServiceInstallation : ConfiguratorAction
    {
        /// <summary>
        /// Seconds, compared against the stopwatch in the polling loop.
        /// </summary>
        public const double ServiceStartTimeout = 20;

        public bool ShouldInstall { get; }
        public bool ShouldStart { get; }

        public ServiceInstallation( bool install = true, bool start = true )
        {
            ShouldInstall = install;
            ShouldStart = start;
        }

        protected override async Task ExecuteOverride()
        {
            string name = this.P.ServiceName;
            string displayName = this.P.ServiceDisplayName ?? "CUBE Repository " + Configurator.RepositoryName;
            ServiceStatus status;

            try
            {
                var installer = ServiceInstallerFactory.GetServiceInstaller();
                status = installer.QueryStatus( name );
                if( ShouldInstall && !status.IsInstalled )
                {
                    PlatformHelper.InstallRepositoryService( name,
                        this.Configurator.WorkingDirectory,
                        this.Configurator.ConfigurationFileName,
                        displayName );
                }
                // status still holds the value queried before any installation.
                if( ShouldStart && !status.IsRunning )
                {
                    installer.StartService( name );
                }

                // The loop body runs at least once, so the step waits 500 ms even for a service
                // that already runs, and the running check applies whether or not ShouldStart is
                // set.
                var swatch = Stopwatch.StartNew();
                do
                {
                    await Task.Delay( 500 );
                    status = installer.QueryStatus( name );
                }
                while( !status.IsRunning && swatch.Elapsed.TotalSeconds < ServiceStartTimeout );

                if( !status.IsRunning ) throw new System.ApplicationException( "E5003-11: service was NOT started (timeout)." );
            }
            catch( Exception ex )
            {
                throw new System.ApplicationException( $"E5004-10: service installation failed.", ex );
            }
        }
    }
}
