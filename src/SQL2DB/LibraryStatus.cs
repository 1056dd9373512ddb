using System;

namespace SQL2DB
{
    /// <summary>
    /// What the probe of the native engine library found; Version is null when the library is
    /// not installed.
    /// </summary>
    public class LibraryStatus
    {
        public Version Version { get; set; }

        public string InstallationDirectory { get; set; }

        public string FileName { get; set; }
    }
}
