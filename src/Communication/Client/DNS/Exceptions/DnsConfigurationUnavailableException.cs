/*
 * Exception type that carries only a message and adds no members of its own.
 */
using System;

namespace Communication.Client.DNS.Exceptions {

  public class DnsConfigurationUnavailableException
    :Exception
  {

    public DnsConfigurationUnavailableException(string message)
      : base(message) {
    }
  }

}
