/*
 * Wraps a stream the caller already holds, returning it unchanged and reporting false for
 * DisposeOnClose.
 */
using System.IO;

namespace QUASADEX.Serialization.Accessors
{
	public class DirectStreamAccessor : StreamAccessor
	{
		private Stream _stream;

		public override bool DisposeOnClose => false;

		public DirectStreamAccessor(Stream stream)
		{
			_stream = stream;
		}

		public override Stream GetStream() => _stream;
	}
}
