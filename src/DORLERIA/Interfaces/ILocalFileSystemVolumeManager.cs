using DORLERIA.Local;

namespace DORLERIA.Interfaces
{
    /// <summary>
    /// This interface allows users to gain access to a global interface for resolving local file systems paths
    /// (as opposed to the windows API, which can be a bit cumbersome).
    /// </summary>
    public interface ILocalFileSystemVolumeManager
    {
        /// <summary>
        /// Returns the volume details for the volume that holds path.
        /// </summary>
        LocalVolumeInformation GetVolumeInformation(string path);
    }
}
