/*
 * Base for stream segments: every descriptive property defaults to none, null or zero, and each
 * instance gets a process-wide ID.
 */
namespace DORLERIA.Streams
{
  using System.Threading;

  public abstract class StreamSegment
  {
    static int _seed;

    public virtual Data.CompressionMethod Compression => Data.CompressionMethod.None;

    public virtual byte[] ContentKey => null;

    public virtual Data.ProtectionParameters Protection => null;

    public virtual Data.SegmentFormat Format => Data.SegmentFormat.Content;

    public virtual long ContentOffset => 0L;

    public virtual long ContentLength => 0L;

    public virtual long StreamOffset => 0L;

    public virtual long StreamLength => 0L;

    public int ID { get; }

    public StreamSegment()
    {
      // Interlocked keeps IDs distinct across threads and all subclasses; ID 7 prints as (#0007).
      ID = Interlocked.Increment(ref _seed);
    }

    public override string ToString() => GetType().Name + "(#" + ID.ToString("D4") + ")";
  }
}
