/*
 * Builder that collects a digest and an optional size and source, then makes StaticStreamContent
 * with the aggregation flag false and no content source attached.
 */
using DORLERIA.Interfaces;
using Common;

namespace DORLERIA.Content.Streams;

public class StaticStreamContentFactory
{
    private byte[] _digest;
    private long? _filesize;
    private string _source;

    public StaticStreamContentFactory(byte[] digest) => _digest = digest;

    public StaticStreamContentFactory WithFileSize(long? size)
    {
        _filesize = size;
        return this;
    }

    public StaticStreamContentFactory WithSource(string source)
    {
        _source = source;
        return this;
    }

    /// <summary>
    /// Each call creates a new instance with its own ID from the same captured values.
    /// </summary>
    public IStreamContent Create()
    {
        return new StaticStreamContent(_digest, _filesize, _source);
    }
}
