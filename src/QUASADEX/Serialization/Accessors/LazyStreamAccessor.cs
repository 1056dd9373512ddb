/*
 * Delays building the stream until the first GetStream, then returns that one stream; default Lazy
 * mode runs the factory once across threads.
 */
using System;
using System.IO;

namespace QUASADEX.Serialization.Accessors
{
	internal class LazyStreamAccessor : StreamAccessor
	{
		private readonly Lazy<Stream> _factory;
		public override bool DisposeOnClose => true;
		public LazyStreamAccessor(Func<Stream> factory)
		{
			_factory = new Lazy<Stream>(factory);
		}

		public override Stream GetStream()
		{
			return _factory.Value;
		}
	}
}
