namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// The checksum of a namespace object.
    /// </summary>
    public class NamespaceChecksumResult
    {
        public BinaryIdentifier Digest;
    }
}
