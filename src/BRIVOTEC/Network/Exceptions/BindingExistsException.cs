/*
 * Exception type for an already existing binding that carries only a message.
 */
using System;

namespace BRIVOTEC.Network.Exceptions
{
  public class BindingExistsException : Exception
  {
    public BindingExistsException(string message) : base(message) { }
  }
}
