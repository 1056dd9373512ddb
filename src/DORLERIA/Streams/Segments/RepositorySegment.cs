/*
 * A stream segment whose content lives in a repository, identified by a stream key with an offset
 * and length inside that stream. One constructor rebuilds it from SegmentData and a locator; the
 * other clones an existing segment onto another stream key and offset. All values are fixed at
 * construction.
 */
namespace DORLERIA.Streams.Segments
{
  using DORLERIA.Streams.Data;
  using Common;

  public class RepositorySegment : StreamSegment
  {
    public byte[] StreamKey;

    public RepositorySegment(IRepositoryLocator repository, SegmentData sdata)
    {
      Format = sdata.Format;
      // A null repository throws ArgumentNullException; the locator passed in is used and
      // SegmentData's RepositoryURI is not read.
      Repository = repository ?? throw new System.ArgumentNullException(nameof(repository));
      ContentKey = sdata.ContentKey;
      ContentOffset = sdata.ContentOffset;
      ContentLength = sdata.ContentLength;
      StreamKey = sdata.StreamKey;
      StreamOffset = sdata.StreamOffset;
      StreamLength = sdata.StreamLength;
      Compression = sdata.Compression;

      // Protection stays null for ProtectionMethod.None, which SegmentData maps back to None.
      Protection =
        ProtectionMethod.None != sdata.Protection ?
        new ProtectionParameters() { Method = sdata.Protection, ContentKey = sdata.ContentKey }
        : null;
    }

    public RepositorySegment(RepositorySegment rseg, byte[] streamkey, long streamoffset)
    {
      Format = rseg.Format;
      Repository = rseg.Repository;
      ContentKey = rseg.ContentKey;
      ContentOffset = rseg.ContentOffset;
      ContentLength = rseg.ContentLength;
      StreamKey = streamkey;
      StreamOffset = streamoffset;
      StreamLength = rseg.StreamLength;
      Compression = rseg.Compression;
      // The clone shares the same ProtectionParameters object as its source.
      Protection = rseg.Protection;
    }

    public override CompressionMethod Compression { get; }

    public override byte[] ContentKey { get; }

    public override long ContentOffset { get; }

    public override long ContentLength { get; }

    public override SegmentFormat Format { get; }

    public override ProtectionParameters Protection { get; }

    public IRepositoryLocator Repository { get; }

    public override long StreamLength { get; }

    public override long StreamOffset { get; }

    public override string ToString()
    {
      return GetType().Name + "(" + StreamKey?.To20String() + ")";
    }
  }
}
