/*
 * Holds counts of files, directories and bytes for a workspace URI, with a digest, its format and
 * a content-checked flag.
 */
namespace DORLERIA.Shell.Data
{
    public class ChecksumResult
    {
        public string WorkspaceURI;

        public int NumberOfFiles;

        public int NumberOfDirectories;

        public long NumberOfBytes;

        public byte[] Digest;

        public string Format;

        public bool WasContentChecked;
    }
}
