/*
 * Describes one piece of a range read: where it lies in the map, where it starts inside its
 * content and how long it runs; gap pieces carry default content and content offset zero.
 */
namespace Common.Segmentation;



public class ReadInstruction<T>
{
  public long FileOffset;
  public readonly long ContentOffset;
  public readonly long Length;
  public readonly T Content;

  public ReadInstruction(long fileoffset,
    long offset, long length, T content)
  {
    Content = content;
    FileOffset = fileoffset;
    ContentOffset = offset;
    Length = length;
  }

  public override string ToString()
  {
    return $"{GetType().Name}(" +
      new string[] {
          $"0x{FileOffset:X6}",
          $"0x{ContentOffset:X6}",
          $"0x{Length:X6}",
          Content?.ToString()?.SQLIDQuote(),
      }.ToSeparatorList()
      + ")";
  }
}
