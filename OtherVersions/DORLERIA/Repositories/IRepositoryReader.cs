/*
 * Declares synchronous and task-based reads from a segment map, at a stream position, into a
 * caller buffer.
 */
using System.Threading.Tasks;
using DORLERIA.Streams;
using DORLERIA.Streams.IO;

namespace DORLERIA.Repositories
{
	public interface IRepositoryReader
	{
		int Read(StreamSegmentMap map, long position, byte[] buffer, int offset, int count);
		
		Task<RepositoryReadResult> ReadAsync(StreamSegmentMap map, long position, byte[] buffer, int offset, int count);
	}
}
