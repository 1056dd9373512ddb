using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace SQL2DB
{
    /// <summary>
    /// The native SQL2DB engine library (LIBDB.DLL, on Unix libdb.so) is not part of this
    /// repository; it is installed beside the program. The check runs once per process.
    /// </summary>
    public static class LibraryInstaller
    {
        private static readonly Lazy<Task<LibraryStatus>> _status = new Lazy<Task<LibraryStatus>>(() => Task.Run(Probe));

        public static bool IsLibraryInstalled => Status.Result.Version != null;

        /// <summary>
        /// The probe of the installed library, run once on first use.
        /// </summary>
        public static Task<LibraryStatus> Status => _status.Value;

        /// <summary>
        /// Allows the library to be built from its sources; those sources are not part of this
        /// repository, so only the installed library is probed.
        /// </summary>
        public static bool EnableLibraryBuild { get; set; }

        private static LibraryStatus Probe()
        {
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            var filename = Path.Combine(directory, Environment.OSVersion.Platform == PlatformID.Unix ? "libdb.so" : "LIBDB.DLL");
            var status = new LibraryStatus { InstallationDirectory = directory, FileName = filename };
            if (File.Exists(filename))
            {
                var info = FileVersionInfo.GetVersionInfo(filename);
                status.Version = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            }
            return status;
        }
    }
}
