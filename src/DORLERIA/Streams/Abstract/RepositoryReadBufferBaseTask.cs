using System;
using Common;

namespace DORLERIA.Streams.Abstract
{
	/// <summary>
	/// This is the base class for any buffer-based read task.
	/// </summary>
	internal abstract class RepositoryReadBufferBaseTask : RepositoryReadTask
	{
		#region Constructors

		/// <summary>
		/// Offsets and count are narrowed to Int32 without a range check; values above
		/// Int32.MaxValue wrap around.
		/// </summary>
		public RepositoryReadBufferBaseTask(Int64 contentoffset , Byte[] buffer, Int64 bufferoffset, Int64 count)
		{
			Buffer = buffer;
			BufferOffset = (Int32)bufferoffset;
			ContentOffset = (Int32)contentoffset;
			Length = (Int32)count;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the array of bytes that receive the read data.
		/// </summary>
		protected Byte[] Buffer { get; }

		/// <summary>
		/// Gets the offset within the destination buffer at which
		/// the data are deposited.
		/// </summary>
		protected Int32 BufferOffset { get; }

		/// <summary>
		/// Gets the offset relative to the head of the target stream
		/// at which the read is to occur.
		/// </summary>
		protected Int32 ContentOffset { get; }

		/// <summary>
		/// The number of bytes to be read.
		/// </summary>
		protected Int32 Length { get; }
		#endregion
	}
}
