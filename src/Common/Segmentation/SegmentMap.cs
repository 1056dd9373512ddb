/*
 * Keeps an ordered set of non-overlapping ranges, each pointing into a slice of some content,
 * where a later write replaces whatever it covers. Entries live in a sorted list keyed by start
 * offset; Write finds the entry at or before the write start by binary search, cuts overlapped
 * neighbours into left and right remainders and swaps them in. Read walks the same list from that
 * entry and turns it into consecutive read instructions, inserting blank pieces wherever no entry
 * covers the span. A shared sentinel at offset long.MaxValue stands for the position past the last
 * entry, so walks stop without extra bounds checks.
 */
namespace Common.Segmentation;

using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

public class SegmentMap<T> : ISegmentMap<T>
{
  /// <summary>
  /// Subclasses can return false here, which makes Write throw.
  /// </summary>
  public virtual bool CanWrite => true;

  protected object SyncRoot { get; }

  public SegmentMap()
  {
    SyncRoot = new();
    _entries = new();
  }

  public int SegmentCount
    => _entries.Count;

  /// <summary>
  /// Copies the contents into an array under the lock so callers can enumerate without holding it.
  /// </summary>
  public IEnumerable<T> Segments
  {
    get
    {
      lock (SyncRoot)
        return _entries
          .Values
          .Select(e => e.Content)
          .ToArray();
    }
  }

  public long Start
    => GetStartOffset();

  public long Limit
    => GetLimitOffset();

  protected virtual bool Verbose
    => false;

  /// <summary>
  /// Logs a warning with a stack trace and throws, so a broken invariant stops the operation
  /// instead of leaving the list half changed.
  /// </summary>
  protected void Check(bool condition, string? message = null)
  {
    if (!condition)
    {
      message ??= "E4224-06: segment map check error.";
      Log.CreateWarning()
        .WithHeader(message)
        .WithStackTrace()
        .Submit();
      throw new ApplicationException(message);
    }
  }

  /// <summary>
  /// Verifies that offsets strictly increase and that no entry starts before the previous entry's
  /// limit, the no-overlap rule Write keeps.
  /// </summary>
  protected void CheckBlockMap()
  {
    long prev = -1;
    long last = -1;

    foreach (var E in _entries.Values)
    {
      Check(prev < E.Offset);
      Check(last <= E.Offset);
      prev = E.Offset;
      last = E.Limit;
    }
  }

  /// <summary>
  /// Conditional("DEBUG") removes these calls and their argument expressions from non-DEBUG builds,
  /// so trace formatting costs nothing there.
  /// </summary>
  [Conditional("DEBUG")]
  protected void Trace(string message,
    params object[] data)
  {
    Trace(Verbose, message, data);
  }

  [Conditional("DEBUG")]
  protected void Trace(bool condition,
    string message, params object[] data)
  {
    if (condition)
    {
      Log.CreateDebug()
        .WithHeader("[{0,-30}] {1}", this, message)
        .WithData(data)
        .Submit();
    }
  }

  /// <summary>
  /// Return a segment based on its index
  /// </summary>
  public T? GetSegment(int index)
  {
    T? content = default;
    lock (SyncRoot)
    {
      // A negative index counts from the end: with 5 entries, -1 becomes 4.
      index = index < 0 ?
        _entries.Count + index : index;

      content = _entries.Values[index].Content;
    }
    return content;
  }

  /// <summary>
  /// Clear the entire content
  /// </summary>
  public void Clear()
  {
    lock (SyncRoot)
      _entries.Clear();
  }

  /// <summary>
  /// Write a segment to this segmentmap
  /// </summary>
  public void Write(long offset, long length, long ts, T content, long co = 0)
  {
    List<Entry>
      newEntryList = new();


    HashSet<Entry>
      removeEntrySet = new();

    if (!CanWrite)
    {
      throw new InvalidOperationException(
        "E4262-42: segment-map is read-only.");
    }

    if (length <= 0)
    {
      throw new ArgumentException(
        "E4327-26: write length must be a positive integer.");
    }

    Entry newEntry = new(offset, length, ts, content, co);

    lock (SyncRoot)
    {
      Entry currentEntry;

      // b points at the entry starting at or before offset, or 0 when none does; on an empty map
      // GetEntry returns the sentinel.
      int b = FindFirstBlock(offset);
      currentEntry = GetEntry(b);

      // That entry ends at or before the write, so the first affected entry is the next one.
      if (currentEntry.Limit <= offset)
        currentEntry = GetEntry(++b);
      
      // An entry straddling the start keeps its head as a shortened entry under its original key;
      // the old entry is still removed by the loop below.
      if (currentEntry.Offset < offset)
      {
        newEntryList.Add(SplitEntryLeft(currentEntry, offset));
      }

      newEntryList.Add(newEntry);

      long limit = newEntry.Limit;

      // Every entry starting before the new limit is overlapped. Example: with [0,100) and a write
      // of [40,60), the result is [0,40), the new [40,60), and [60,100) whose content offset moves
      // up by 60.
      while (!currentEntry.IsTail && currentEntry.Offset < limit)
      {
        removeEntrySet.Add(currentEntry);
        if(limit < currentEntry.Limit)
        {
          newEntryList.Add(
            SplitEntryRight(currentEntry, limit));
        }
        currentEntry = GetEntry(++b);
      }

      // Removal must come first because the left piece reuses the old key and SortedList.Add
      // throws on a duplicate.
      foreach (var e in removeEntrySet)
        _entries.Remove(e.Offset);
      
      foreach (var e in newEntryList)
        _entries.Add(e.Offset, e);
    }
  }

  public IEnumerable<ReadInstruction<T>> Read(long offset, long length)
  {
    List<ReadInstruction<T>>
      readList = new();

    lock (SyncRoot)
    {
      // ReadInstructions is lazy, so enumerating it here keeps every entry lookup under the lock.
      foreach (var instr in ReadInstructions(offset, length))
      {
        // Fills any gap between consecutive instructions with a blank piece, so the result covers
        // the span without holes.
        if (offset < instr.FileOffset)
        {
          readList.Add(GetBlankRead(
            offset, (instr.FileOffset - offset)));
          offset = instr.FileOffset;
        }
        readList.Add(instr);
        offset += instr.Length;
      }
    }

    Trace(
      "M4224-04: segment map read result:",
      readList.ToSeparatorList("\n"));

    return readList;
  }

  /// <summary>
  /// An index past the end returns the shared sentinel, letting walks step one beyond the last
  /// entry; a negative index throws.
  /// </summary>
  private Entry GetEntry(int index)
  {
    Entry? entry;
    if (index >= 0 && index < _entries.Count)
    {
      entry = _entries.Values[index];
    }
    else if ( 0 > index)
    {
      throw new ArgumentException(
        "E4463-01: invalid index.");
    }
    else
    {
      entry = LastEntry;
    }

    return entry;
  }

  /// <summary>
  /// Binary search for the first entry whose offset is not below offset, then a step back when that
  /// entry starts after it. Example: entries at 0, 40 and 60 give 1 for offset 50 and 2 for offset
  /// 60. An offset before all entries gives 0, whose entry may start after offset, so callers still
  /// compare.
  /// </summary>
  private int FindFirstBlock(long offset)
  {
    int left = 0;
    int last = _entries.Count;
    int rite = last;

    while (left < rite)
    {
      int middle = (left + rite) / 2;
      Entry entry = _entries.Values[middle];
      if (entry.Offset < offset)
      {
        left = middle + 1;
      }
      else
      {
        rite = middle;
      }
    }

    if(0 < left && left <= last)
    {
      var entry = left < last ? 
        _entries.Values[left] : 
        LastEntry;
      if (offset < entry.Offset)
      {
        --left;
      }
    }

    return left;
  }

  /// <summary>
  /// Keeps the part of e before offset; the content offset is unchanged because the head starts
  /// where e did.
  /// </summary>
  private Entry SplitEntryLeft(Entry e, long offset)
  {
    Check(e.Offset < offset && offset < e.Limit);
    return new Entry(e.Offset, offset - e.Offset,e.TS, e.Content, e.ContentOffset);
  }

  /// <summary>
  /// Keeps the part of e from offset on and advances the content offset by the cut length, so
  /// content stays aligned with map positions.
  /// </summary>
  private Entry SplitEntryRight(Entry e, long offset)
  {
    Check(offset < e.Limit);
    return new Entry(offset, e.Limit - offset, e.TS, e.Content, e.ContentOffset + offset - e.Offset);
  }

  /// <summary>
  /// Returns long.MaxValue when called with no arguments.
  /// </summary>
  private long Min(params long[] arguments)
  {
    long m = long.MaxValue;
    foreach (long a in arguments)
      m = Math.Min(m, a);
    return m;
  }


  /// <summary>
  /// Yields pieces covering [offset, offset+length) in order, with blank pieces for uncovered gaps.
  /// Example: one entry [10,20) with content offset 5 and a read of 0 for 30 yields blank [0,10), a
  /// content read at 5 for 10, then blank [20,30).
  /// </summary>
  private IEnumerable<ReadInstruction<T>> ReadInstructions(long offset, long length)
  {
    long limit = offset + length;

    int index = FindFirstBlock(offset);
    Entry? current = GetEntry(index);

    Trace($"M4224-05: head [{current?.ToString()}] ...");

    Check((offset <= limit), "E4463-02: offset beyond limit.");

    // The sentinel ends the walk; next is fetched ahead because its start bounds how far current
    // may be read.
    while (!current.IsTail && offset < limit)
    {
      var nextIndex = ++index;
      var next = GetEntry(nextIndex);

      Trace($"M4224-05: next [{next?.ToString()}] ...");

      if (
        // current ends at or before the offset:
        // skip over it
        current.Limit <= offset
      )
      {
      }
      else if (limit <= current.Offset)
      {
        // current starts at or past the limit: the rest is one blank piece
        break;
      }
      else if (offset < next.Offset)
      {
        if (offset < current.Offset)
        {
          var ins = GetBlankRead(
            offset, (current.Offset - offset));

          Trace($"M4224-07: read [{ins.ToString()}]");
          yield return ins;

          offset += ins.Length;
        }

        Check((current.Offset <= offset));

        // The piece stops at the earliest of the next entry's start, current's end and the read
        // limit.
        long end = Min(next.Offset, current.Limit, limit);

        if (offset < end)
        {
          // The content position is the distance into current plus current's own content offset.
          var ins = new ReadInstruction<T>(
            offset, 
            offset - current.Offset + current.ContentOffset,
            (end - offset), 
            current.Content
            );

          Trace($"M4224-03: read [{ins.ToString()}]");
          yield return ins;

          offset = end;
        }
      }

      current = next;
    }

    // Whatever the entries did not reach becomes a trailing blank piece.
    if (offset < limit)
    {
      var ins = GetBlankRead(offset, limit - offset);

      Trace($"M4224-08: read [{ins.ToString()}]");
      yield return ins;
    }
  }

  private ReadInstruction<T> GetBlankRead(
    long fileoffset, long length)
  {
    return new ReadInstruction<T>(fileoffset, 0, length, default);
  }

  /// <summary>
  /// Offset long.MaxValue marks the sentinel as tail and places it above every real start.
  /// </summary>
  private static Entry LastEntry =
    new(long.MaxValue, 0, 0, default, 0);

  protected long GetStartOffset()
  {
    return 0L;
  }

  protected long GetLimitOffset()
  {
    // The map's end is the last entry's limit, or 0 when the map is empty.
    return 0 < _entries.Count ?
      _entries.Last().Value.Limit : 0;
  }

  /// <summary>
  /// Keyed by each entry's start offset; Write keeps entries from overlapping.
  /// </summary>
  protected readonly SortedList<long, Entry> _entries;

  /// <summary>
  /// One range of the map: Offset inclusive, Limit exclusive, and ContentOffset is the content
  /// position matching Offset.
  /// </summary>
  protected class Entry
  {
    public T Content { get; }
    public long ContentOffset { get; }
    public long Limit { get; }
    public long Offset { get; }
    public long Length => Limit - Offset;
    public long TS { get; }

    public bool IsTail
      => Offset == long.MaxValue;


    public Entry(long offset, long length, long ts,
      T content, long co = 0)
    {
      Offset = offset;
      Limit = offset + length;
      ContentOffset = co;
      Content = content;
      TS = ts;
    }

    public override string ToString()
    {
      var s = Offset < long.MaxValue ? $"{Offset:X8}..{Limit:X8}" : "EOF";
      s = $"#{TS:D4}: {s}";
      s += $" :{ContentOffset:X6}";
      s += $" :{Length:X6}";

      return $"SEGMENT({s})";
    }
  }
}
