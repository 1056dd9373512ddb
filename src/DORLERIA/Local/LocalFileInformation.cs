using System;
using System.IO;

namespace DORLERIA.Local
{
    /// <summary>
    /// What the local file system tells about one file or directory.
    /// </summary>
    public class LocalFileInformation
    {
        public string FullPath { get; }
        public string Name { get; }
        public bool IsDirectory { get; }
        public long Length { get; }
        public DateTime CreationTimeUtc { get; }
        public DateTime LastWriteTimeUtc { get; }

        public LocalFileInformation(FileSystemInfo info)
        {
            FullPath = info.FullName;
            Name = info.Name;
            IsDirectory = info is DirectoryInfo;
            Length = (info as FileInfo)?.Length ?? 0;
            CreationTimeUtc = info.CreationTimeUtc;
            LastWriteTimeUtc = info.LastWriteTimeUtc;
        }

        /// <summary>
        /// Null when nothing is at the path.
        /// </summary>
        public static LocalFileInformation FromPath(string path)
        {
            if (Directory.Exists(path)) return new LocalFileInformation(new DirectoryInfo(path));
            if (File.Exists(path)) return new LocalFileInformation(new FileInfo(path));
            return null;
        }
    }
}
