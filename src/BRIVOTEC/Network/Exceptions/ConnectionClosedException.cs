/*
 * Exception type for a closed connection that carries only a message.
 */
using System;

namespace BRIVOTEC.Network.Exceptions
{
  public class ConnectionClosedException : System.Exception
  {
    public ConnectionClosedException(string message) : base(message) { }
  }
}
