using System;
using System.IO;

namespace SQL2DB
{
    /// <summary>
    /// The native SQL2DB engine library (LIBDB.DLL, on Unix libdb.so) is not part of this
    /// repository; it is installed beside the program. The check runs once per process.
    /// </summary>
    public static class LibraryInstaller
    {
        private static readonly Lazy<bool> _installed = new Lazy<bool>(() =>
            File.Exists(Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                Environment.OSVersion.Platform == PlatformID.Unix ? "libdb.so" : "LIBDB.DLL")));

        public static bool IsLibraryInstalled => _installed.Value;
    }
}
