/*
 * Holds the mount point, share name, workspace key, collection path and provider name that
 * DriveMapping reads when connecting.
 */
namespace DORLERIA.Shell.Data
{
    public class DriveMappingParameters
    {
        public string MountPoint;

        public string ShareName;

        public string WorkspaceKey;

        public string CollectionPath;

        public string Provider;
    }
}
