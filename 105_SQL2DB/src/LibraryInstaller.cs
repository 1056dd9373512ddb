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
        private static readonly string _path = Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory,
            Environment.OSVersion.Platform == PlatformID.Unix ? "libdb.so" : "LIBDB.DLL");

        private static readonly Lazy<bool> _installed = new Lazy<bool>(() => File.Exists(_path));

        public static bool IsLibraryInstalled => _installed.Value;

        /// <summary>
        /// Set from the shell's parameters; the library is not built here, it is installed beside the program.
        /// </summary>
        public static bool EnableLibraryBuild { get; set; }

        /// <summary>
        /// The installed library, or null when there is none.
        /// </summary>
        public static Task<LibraryStatus> Status => Task.Run(() => IsLibraryInstalled ? new LibraryStatus
        {
            Version = Version.TryParse(FileVersionInfo.GetVersionInfo(_path).FileVersion, out var v) ? v : null,
            InstallationDirectory = Path.GetDirectoryName(_path),
            FileName = Path.GetFileName(_path),
        } : null);
    }
}
