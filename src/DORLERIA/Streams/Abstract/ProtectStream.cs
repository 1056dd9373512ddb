using System;
using Common;
using System.IO;
using System.Diagnostics;

namespace DORLERIA.Streams.Abstract
{
	using Diagnostics;

	#region ProtectStream

	/// <summary>
	/// This abstract class adapts an input or output stream.
	/// </summary>
	internal abstract class ProtectStream : Stream
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ProtectStream"/> class.
		/// </summary>
		public ProtectStream(Stream basestream)
		{
			BaseStream = basestream;
		}
		#endregion

		#region Properties

		protected virtual Boolean Verbose => false;

		public override Boolean CanRead
		{
			// Reports both readable and writable; the subclass decides which direction actually
			// works.
			get { return true; }
		}

		public override Boolean CanSeek
		{
			get { return false; }
		}

		public override Boolean CanWrite
		{
			get { return true; }
		}

		public override Int64 Length
		{
			get { throw new NotSupportedException(); }
		}

		public override Int64 Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		protected Stream BaseStream { get; }
		#endregion

		#region Methods

		public override String ToString() => GetType().Name;

		/// <summary>
		/// This method outputs a message to the out stream with a standard
		/// header, given that the specified condition is satisfied.
		/// </summary>
		[Conditional("VERBOSE")]
		protected void Trace(Boolean condition, String message, params Object[] data)
		{
			if (condition)
			{
				Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}

		/// <summary>
		/// Clears all buffers for this stream and causes any buffered data to be written
		/// to the underlying device.
		/// </summary>
		public override void Flush()
		{
		}

		public override Int64 Seek(Int64 offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(Int64 value)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
	#endregion
}
