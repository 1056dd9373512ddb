using System;

namespace DORLERIA.Local
{
    /// <summary>
    /// Represents all information Local knows about a volume.
    /// </summary>
    public class LocalVolumeInformation
    {
        /// <summary>
        /// File-system name (equivalent to windows VolumeInfo.FileSystemName)
        /// </summary>
        public string FileSystemName;

        /// <summary>
        /// Device / volume name (equivalent to windows VolumeInfo.VolumeName)
        /// </summary>
        public string VolumeName;

        /// <summary>
        /// True iff the filesystem can store a datetime timestamps to 100ns precision (windows NTFS is any indication).
        /// </summary>
        public bool SupportsExactTimes;

        /// <summary>
        /// For Unix, the Unix mount point (not supported on Windows). Useful for breaking paths into mount & relative.
        /// </summary>
        public string MountPoint;

        /// <summary>
        /// For unix, the relative path (RP = P - MPP)
        /// </summary>
        public string RelativePath;

        /// <summary>
        /// The guid that uniquely identifies this volume.
        /// </summary>
        public Guid VolumeGuid;
    }
}
