/*
 * Internal exception type for an incomplete buffer that carries only a message.
 */
using System;

namespace BRIVOTEC.Network.Exceptions
{
  internal class BufferIncompleteException : Exception
  {
    public BufferIncompleteException(string message) : base(message) { }
  }
}
