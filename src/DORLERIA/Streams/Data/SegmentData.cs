/*
 * Flattens one RepositorySegment and its placement in a file into plain public fields;
 * RepositorySegment's constructor reads these fields back.
 */
namespace DORLERIA.Streams.Data
{
  using DORLERIA.Streams.Segments;
  using Common;
  using Common.Segmentation;
  using System;

  public class SegmentData
  {
    public CompressionMethod Compression;
    public byte[] ContentKey;
    public long FileLength;
    public long FileOffset;
    public SegmentFormat Format;
    public ProtectionMethod Protection;
    public string RepositoryURI;

    // From segment
    //
    public long ContentOffset;

    public long ContentLength;

    public byte[] StreamKey;
    public long StreamLength;
    public long StreamOffset;

    // From indirected segment
    //
    public LocatorData Locator;

    public SegmentData()
    {
    }

    /// <summary>
    /// Takes the instruction's file offset and length as the section, and its content offset as the
    /// extra offset into the segment.
    /// </summary>
    public SegmentData(ReadInstruction<StreamSegment> ri)
      : this(new StreamSection(ri.FileOffset, ri.Length), ri.ContentOffset, ri.Content)
    {
    }

    public SegmentData(StreamSection section, long segmentoffset, StreamSegment segment)
      : this()
    {
      FileOffset = section.Offset;
      FileLength = section.Length;

      Format = segment.Format;
      // A segment without Protection is recorded as ProtectionMethod.None.
      Protection = segment.Protection?.Method ?? Data.ProtectionMethod.None;
      Compression = segment.Compression;

      // Adds the read offset to the segment's own offset: a segment starting at 0x100 that is read
      // from 0x20 into it records 0x120.
      ContentOffset = segment.ContentOffset + segmentoffset;
      ContentLength = segment.ContentLength;

      if (segment is RepositorySegment rs)
      {
        RepositoryURI = rs.Repository?.Location;
        // The content key is taken from Protection, so an unprotected segment is stored with a
        // null ContentKey.
        ContentKey = rs.Protection?.ContentKey;
        StreamKey = rs.StreamKey;
        StreamOffset = rs.StreamOffset;
        StreamLength = rs.StreamLength;
      }
      else
      {
        // Only a RepositorySegment can be flattened; any other segment type, NullSegment included,
        // throws ArgumentException.
        throw new ArgumentException("E4262-34: unable to serialize [" + segment + "].");
      }
    }
  }
}
