/*
 * Exception type that carries only a message, with no members of its own.
 */
using System;

namespace Communication.Client.DNS.Exceptions {

  public class DnsTimeoutException
    : Exception
  {
    public DnsTimeoutException(string message)
      :base(message)
    {
    }
  }

}
