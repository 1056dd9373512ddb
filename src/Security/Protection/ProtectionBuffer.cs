/*
 * Moves stream data through a cipher transform and a MAC in fixed-size chunks. A small state
 * machine drives it, so the calls must come in a set order. For encryption each chunk takes Read,
 * Transform, MAC, Write, and one more Transform, MAC, Write finishes the padded tail; orders that
 * MAC before transforming are also accepted. Writing a chunk returns the buffer to initial, where
 * Read may run again, or to last once a short read has been seen; writing the tail ends in final.
 * Calls in any other state throw InvalidOperationException.
 */
using Common;
using Security.Exceptions;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace Security.Protection
{
	internal class ProtectionBuffer
	{
		public byte[] Tail { get; private set; }

		private enum State
		{
			initial,
			input,
			encrypt,
			mac,
			output,
			tail,
			final,
			last,
			read
		}

		private readonly int _buffersize;
		private State _state;
		private byte[] Data => this._buffer;
		private byte[] _buffer;
		public int BufferSize => this._buffersize;
		public int BytesAvailable { get; private set; }
		public int BytesTransformed { get; private set; }
		public int BytesRemaining { get; private set; }
		/// <summary>
		/// A short read marks the end of input; an input that is an exact multiple of BufferSize
		/// needs one more, empty, read to reach it.
		/// </summary>
		public bool IsLastBlock => (this.BytesAvailable < this.BufferSize);

		public ProtectionBuffer(int buffersize)
		{
			this._buffersize = buffersize;
		}

		[Conditional("VERBOSE")]
		private void Trace(string format, params object[] args)
		{
			Log.Debug($"[{this.GetType().Name}] {format}", args);
		}

		private long _inputbytes = 0;
		private long _outputbytes = 0;

		[Conditional("VERBOSE")]
		private void TraceInput(string format, params object[] args)
		{
			Log.Debug($"[{this.GetType().Name}] {format}", args);
		}

		[Conditional("VERBOSE")]
		private void TraceOutput(string format, params object[] args)
		{
			string argv = $"{this._outputbytes:X8} output ";
		}

		public ProtectionBuffer Read(Stream stream, long maxcount = 0L)
		{
			this.SetState(State.read);
			int buffersize = this.BufferSize;
			// A positive maxcount caps the read below BufferSize, and reading fewer bytes than
			// that cap throws.
			int limit = Math.Min(maxcount > 0 ? ((int)maxcount) : buffersize, buffersize);
			int read = 0;
			int count;
			while (read < limit && (count = stream.Read(this.Data, read, limit - read)) > 0)
			{
				read += count;
			}
			this.BytesAvailable = read;
			if (maxcount != 0 && limit != this.BytesAvailable)
			{
				throw new Exception($"unable to read the requested number of bytes from the stream.");
			}
			this._inputbytes += this.BytesAvailable;
			this.SetState(State.input);
			return this;
		}

		public ProtectionBuffer Transform(ICryptoTransform transform)
		{
			if (this._state == State.input)
			{
				this.SetState(State.encrypt);

				// Only whole cipher blocks are transformed, in place. Example: 3620 bytes with
				// 16-byte blocks transform 3616 and leave 4 for the final block.
				this.BytesRemaining = this.BytesAvailable % transform.InputBlockSize;
				this.BytesTransformed = this.BytesAvailable - this.BytesRemaining;
				if (this.BytesTransformed > 0)
				{
					int total = transform.TransformBlock(this._buffer, 0, this.BytesTransformed, this._buffer, 0);
					if (total != this.BytesTransformed)
					{
						throw new NotSupportedException($"unexpected transform [{transform}] did not encrypt all bytes.");
					}
				}
			}
			else if (this._state == State.mac)
			{
				// When the MAC comes first, the chunk must be whole blocks; output goes to a new
				// buffer, and leftover bytes throw after transforming.
				this.SetState(State.encrypt);
				this.BytesRemaining = this.BytesAvailable % transform.InputBlockSize;
				this.BytesTransformed = this.BytesAvailable - this.BytesRemaining;
				byte[] buffer = new byte[this.BufferSize];
				this.BytesTransformed = transform.TransformBlock(this._buffer, 0, this.BytesTransformed, buffer, 0);
				this._buffer = buffer;
				if (this.BytesRemaining > 0)
				{
					throw new SecurityFormatException($"unexpected exceess data.");
				}
			}
			else if (this._state == State.last)
			{
				// Finishes the cipher on the bytes after the last whole block, adding padding, and
				// keeps the result as Tail.
				this.Tail = transform.TransformFinalBlock(this._buffer, this.BytesTransformed, this.BytesRemaining);
				this.SetState(State.tail);
			}
			else if (this._state == State.initial)
			{
				this.SetState(State.tail);
				this.Tail = transform.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
			}
			else throw new InvalidOperationException();
			return this;
		}

		public ProtectionBuffer MAC(ICryptoTransform mac)
		{
			if (this._state == State.tail)
			{
				// Tail is the last MAC input, so the MAC is finalized here.
				mac.TransformFinalBlock(this.Tail, 0, this.Tail.Length);
			}
			else if (this._state == State.encrypt)
			{
				this.SetState(State.mac);
				mac.TransformBlock(this.Data, 0, this.BytesTransformed, null, 0);
				this.SetState(State.output);
			}
			else if (this._state == State.input)
			{
				this.SetState(State.mac);
				mac.TransformBlock(this.Data, 0, this.BytesAvailable, null, 0);
			}
			else if (this._state == State.initial)
			{
				mac.TransformFinalBlock(this.Data, this.BytesTransformed, this.BytesRemaining);
			}
			else throw new InvalidOperationException();
			return this;
		}

		public void Write(Stream stream)
		{
			if (this._state == State.output)
			{
				stream.Write(this.Data, 0, this.BytesTransformed);
				this._outputbytes += this.BytesTransformed;
				if (this.IsLastBlock)
				{
					this.SetState(State.last);
				}
				else
				{
					this.SetState(State.initial);
				}
			}
			else if (this._state == State.tail)
			{
				stream.Write(this.Tail);
				this._outputbytes += this.Tail.Length;
				this.SetState(State.final);
			}
			else if (this._state == State.encrypt)
			{
				stream.Write(this.Data, 0, this.BytesTransformed);
				this._outputbytes += this.BytesTransformed;
				this.SetState(State.initial);
			}
			else throw new InvalidOperationException();
		}

		/// <summary>
		/// Read is allowed only from initial, and the buffer is allocated there on first use.
		/// </summary>
		private void SetState(State snew)
		{
			if (snew == State.read)
			{
				if (this._state != State.initial) throw new InvalidOperationException();
				if (this._buffer == null) this._buffer = new byte[this._buffersize];
			}
			this._state = snew;
		}
	}
}
