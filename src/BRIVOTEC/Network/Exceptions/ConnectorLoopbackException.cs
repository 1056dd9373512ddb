/*
 * Internal exception type for a connector loopback that carries only a message.
 */
using System;

namespace BRIVOTEC.Network.Exceptions
{
  internal class ConnectorLoopbackException : Exception
  {
    public ConnectorLoopbackException(string message) : base(message) { }
  }
}
