/*
 * Exception type for authentication failures that carries only a message.
 */
using System;

namespace BRIVOTEC.Network.Exceptions
{
  public class AuthenticationException : Exception
  {
    public AuthenticationException(string message) : base(message) { }
  }
}
