using System.Runtime.InteropServices;

namespace Common
{
    /// <summary>
    /// The operating system the process runs on.
    /// </summary>
    public static class OperatingSystemDetector
    {
        public static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        public static bool IsUnix => RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
    }
}
