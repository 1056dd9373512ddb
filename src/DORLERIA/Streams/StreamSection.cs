/*
 * An immutable file range given by offset and length, with Limit as its exclusive end.
 */
namespace DORLERIA.Streams
{
  public class StreamSection
  {
    public StreamSection(long offset, long length)
    {
      Offset = offset;
      Length = length;
    }

    public long Offset { get; }

    public long Length { get; }

    public long Limit => Offset + Length;

    public override string ToString()
    {
      // Offset 0x10 with length 0x20 prints StreamSection(00010..00030).
      return GetType().Name + "(" + Offset.ToString("X5") + ".." + Limit.ToString("X5") + ")";
    }
  }
}
