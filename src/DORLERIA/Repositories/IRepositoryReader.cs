/*
 * Reads from a position of a segment-mapped stream into buffer at offset for count bytes,
 * returning an int or, asynchronously, a RepositoryReadResult.
 */
using System.Threading.Tasks;
using DORLERIA.Streams;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.IO;

namespace DORLERIA.Repositories {
  public interface IRepositoryReader {
    int Read(StreamSegmentMap map,long position,byte[] buffer,int offset,int count);
    Task<RepositoryReadResult> ReadAsync(StreamSegmentMap map, long position, byte[] buffer, int offset, int count);
    }
  }
