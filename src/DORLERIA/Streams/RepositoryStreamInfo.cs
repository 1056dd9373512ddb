namespace DORLERIA.Streams
{
    /// <summary>
    /// One stream of a repository that holds content of a locator: its key and stored length.
    /// </summary>
    public class RepositoryStreamInfo
    {
        public byte[] StreamKey { get; }

        public long Length { get; }

        public RepositoryStreamInfo(byte[] streamkey, long length)
        {
            StreamKey = streamkey;
            Length = length;
        }
    }
}
