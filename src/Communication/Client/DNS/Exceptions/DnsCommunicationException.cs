/*
 * Exception type with a message and an inner exception; it adds no members of its own.
 */
using System;

namespace Communication.Client.DNS.Exceptions {

  public class DnsCommunicationException
    : Exception
  {
    public DnsCommunicationException(string message, Exception inner)
      : base(message, inner)
    {

    }
  }

}
