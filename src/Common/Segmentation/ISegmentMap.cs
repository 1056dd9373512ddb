/*
 * Contract for a map that stores written ranges and answers range reads with pieces.
 */
namespace Common.Segmentation;

using System.Collections.Generic;

public interface ISegmentMap<T>
{
  void Write(long offset, long length, long ts, T content, long co);
  IEnumerable<ReadInstruction<T>> Read(long offset, long length);
}
