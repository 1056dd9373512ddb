/*
 * Describes content by length, key, repository URI, segments and IndirectionLevel.
 */
namespace DORLERIA.Streams.Data
{
  public class LocatorData
  {
    public long ContentLength;

    public byte[] ContentKey;

    public string RepositoryURI;

    public SegmentData[] Segments;

    public int IndirectionLevel;
  }
}
