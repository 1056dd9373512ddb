/*
 * A SegmentMap of StreamSegments that adds whole or windowed copying, trimming to a window, a
 * one-way freeze flag, and a check that every entry is backed by a repository. Each operation
 * holds the map's SyncRoot while it reads and rewrites entries.
 */
namespace DORLERIA.Streams
{
  using DORLERIA.Streams.Segments;
  using Common.Segmentation;
  using System.Linq;

  public class StreamSegmentMap : SegmentMap<StreamSegment>
  {
    public StreamSegmentMap()
    {
    }

    public StreamSegmentMap(StreamSegmentMap other)
      : this()
    {
      Copy(other);
    }

    public StreamSegmentMap(StreamSegmentMap other, long offset, long length)
      : this()
    {
      Copy(0L, other, offset, length);
    }

    /// <summary>
    /// Once Freeze has run, this reports false; nothing clears IsFrozen.
    /// </summary>
    public override bool CanWrite => base.CanWrite && !IsFrozen;

    public bool IsPersistent => GetIsPersistent();

    public bool IsFrozen { get; private set; }

    public string ToDebugString() => Read(0L, Limit).ToDebugString();

    public void Copy(StreamSegmentMap map)
    {
      lock (SyncRoot)
      {
        foreach (var ri in map.Read(0L, map.Limit))
        {
          Write(ri.FileOffset, ri.Length, 0L, ri.Content, ri.ContentOffset);
        }
      }
    }

    public void Copy(long offsetto, StreamSegmentMap map, long offsetfrom, long length)
    {
      lock (SyncRoot)
      {
        foreach (var ri in map.Read(offsetfrom, length))
        {
          // Shifts each piece by offsetto minus offsetfrom: copying from 0x1000 to 0, a piece at
          // 0x1200 lands at 0x200.
          long offset = ri.FileOffset - offsetfrom + offsetto;

          Write(offset, ri.Length, 0L, ri.Content, ri.ContentOffset);
        }
      }
    }

    public void Truncate(long start, long length)
    {
      lock (SyncRoot)
      {
        // Reading before Clear keeps the pieces in the window; they are rewritten at their
        // original offsets, not shifted to zero.
        var temp = Read(start, length);

        Clear();

        foreach (var ri in temp)
        {
          Write(ri.FileOffset, ri.Length, 0L, ri.Content, ri.ContentOffset);
        }
      }
    }

    public StreamSegmentMap Freeze()
    {
      lock (SyncRoot)
      {
        if (!IsFrozen)
        {
          IsFrozen = true;
        }
      }

      return this;
    }

    private bool GetIsPersistent()
    {
      bool retval;

      lock (SyncRoot)
      {
        // All returns true for an empty map, so a map with no entries counts as persistent.
        retval = _entries.Values.All(IsPersistentEntry);
      }

      return retval;
    }

    private bool IsPersistentEntry(Entry argument)
    {
      return argument.Content is RepositorySegment;
    }
  }
}
