/*
 * Describes where a stream lives: key, length, encoded form, repositories and segment map, and
 * yields read instructions for an offset and length.
 */
using System.Collections.Generic;
using Common.Segmentation;
using DORLERIA.Streams;

namespace DORLERIA {
  public interface IStreamLocator {
    byte[] ContentKey { get; }
    long ContentLength { get; }
    byte[] EncodedData { get; }
    bool IsPersistent { get; }
    IRepositoryLocator Repository { get; }
    IEnumerable<IRepositoryLocator> Repositories { get; }
    StreamSegmentMap Segments { get; }
    string ToDebugString();

    IEnumerable<ReadInstruction<StreamSegment>> Read(long offset,long length);
    }
  }
