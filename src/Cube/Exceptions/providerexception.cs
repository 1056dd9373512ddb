/*
 * Base for provider errors: derives from Exception and implements IProviderException, so callers
 * can catch either type.
 */
using Cube.Interface;
using System;

namespace Cube.Exceptions
{
  /// <summary>
  /// General purpose provider exception
  /// </summary>
  public class ProviderException : Exception, IProviderException {
    public ProviderException() : base() {

    }

    public ProviderException(string message, Exception ex = null) 
      : base(message, ex) {

    }
  }
}
