using System;

namespace SQL2DB
{
    /// <summary>
    /// The native engine library found beside the program: where it is and its file version.
    /// </summary>
    public class LibraryStatus
    {
        public Version Version { get; set; }

        public string InstallationDirectory { get; set; }

        public string FileName { get; set; }
    }
}
