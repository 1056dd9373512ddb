/*
 * Abstract stream source; default Flush flushes whatever GetStream returns at call time.
 */
using System.IO;

namespace QUASADEX.Serialization.Accessors
{
	public abstract class StreamAccessor
	{
		public abstract bool DisposeOnClose { get; }
		public abstract Stream GetStream();
		public virtual void Flush() { GetStream().Flush(); }
	}

}
