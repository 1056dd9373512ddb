/*
 * Internal exception type for an unavailable connector that carries only a message.
 */
using System;

namespace BRIVOTEC.Network.Exceptions
{
  internal class ConnectorUnavailableException : Exception
  {
    public ConnectorUnavailableException(string message) : base(message) { }
  }
}
