using Common;
using Common.Segmentation;
using DORLERIA.Streams;
using System.Collections.Generic;

namespace DORLERIA
{
	/// <summary>
	/// The interface for locator-handles; a (reference-)pointer to some stream...
	/// </summary>
	public interface IStreamLocator
	{
		/// <summary>
		/// Gets the name of the stream-handle referenced by the locator.
		/// </summary>
		byte[] ContentKey { get; }

		/// <summary>
		/// Length of the referenced content; the writer copies it to the new locator unchanged.
		/// </summary>
		long ContentLength { get; }

		/// <summary>
		/// Its length decides whether the writer moves the locator into a separate record.
		/// </summary>
		byte[] EncodedData { get; }

		bool IsPersistent { get; }
		
		IRepositoryLocator Repository { get; }

		IEnumerable<IRepositoryLocator> Repositories { get; }

		StreamSegmentMap Segments { get; }

		string ToDebugString();

		/// <summary>
		/// Yields one instruction per segment overlapping the range; an instruction's content may
		/// be null for gaps.
		/// </summary>
		IEnumerable<ReadInstruction<DORLERIA.Streams.StreamSegment>> Read(long offset, long length);
	}
}
