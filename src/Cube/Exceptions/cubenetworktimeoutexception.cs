using System;

namespace Cube.Exceptions
{
  /// <summary>
  /// Thrown when a network-wide request times out while waiting for
  /// communication to terminate.
  /// </summary>
  public class CubeNetworkTimeoutException : Exception
  {
    /// <summary>
    /// Initializes a new instance of the CubeNetworkTimeoutException class.
    /// </summary>
    public CubeNetworkTimeoutException(string message, Exception inner = null)
        : base(message, inner)
    { }
  }
}
