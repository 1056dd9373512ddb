/*
 * Internal exception type for an unavailable buffer that carries only a message.
 */
using System;

namespace BRIVOTEC.Network.Exceptions
{
  internal class BufferUnavailableException : Exception
  {
    public BufferUnavailableException(string message) : base(message) { }
  }
}
