/*
 * Maps a drive through WinFSP: Connect builds a service manager from the workspace, sets its drive
 * letter and share name, starts it and returns it as an opaque handle, which Disconnect later
 * stops and disposes.
 */
using Common;
using DORLERIA.Shell;
using DORLERIA.Shell.Drivers.WinFSP;
using System.Threading.Tasks;

namespace DORLERIA.Drivers.WinFSP
{
    class WinFSPMappingProvider : IDriveMappingProvider
    {
        public string Name => "WinFSP";

        public async Task<object> Connect(IWorkspace workspace, Shell.Data.DriveMappingParameters parameters)
        {
            // The direct cast throws if the workspace is not an ICollectionManager.
            var manager = new WinFSPServiceManager((ICollectionManager)workspace);

            // MountPoint is used as the drive letter.
            manager.DriveLetter = parameters.MountPoint;
            manager.ShareName = parameters.ShareName;

            // Both settings are assigned before starting.
            await manager.Start();

            return manager;
        }

        /// <summary>
        /// Handles not created by this provider are ignored.
        /// </summary>
        public async Task Disconnect(object handle)
        {
            Shell.Drivers.WinFSP.WinFSPServiceManager manager = handle as Shell.Drivers.WinFSP.WinFSPServiceManager;

            if (manager != null)
            {
                // Stop is awaited before Dispose.
                await manager.Stop();
                manager.Dispose();
            }
        }
    }
}
