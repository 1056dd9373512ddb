/*
 * Exception type that wraps an inner exception together with a message, adding nothing else.
 */
using System;

namespace Communication.Client.DNS.Exceptions {

  public class DnsNameResolutionException
    : Exception
  {
    public DnsNameResolutionException(string message, Exception inner)
      : base(message, inner)
    {

    }
  }

}
