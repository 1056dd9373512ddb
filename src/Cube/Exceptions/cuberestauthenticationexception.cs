using Cube.Interface;
using System;

namespace Cube.Exceptions
{
  /// <summary>
  /// Thrown by provider when authentication resulted in errors prohibiting access.
  /// </summary>
  public class CubeRestAuthenticationException : ProviderAuthenticationException {
    /// <summary>
    /// Derives from ProviderAuthenticationException, so handlers for that catch it too.
    /// </summary>
    public CubeRestAuthenticationException(string message, Exception inner = null) : base(message, inner) { }
  }
}
