/*
 * Abstract base type whose subclasses supply a digest as a byte array.
 */
namespace DORLERIA.Streams
{
    public abstract class StreamKey
    {
        public abstract byte[] Digest { get; }
    }
}
