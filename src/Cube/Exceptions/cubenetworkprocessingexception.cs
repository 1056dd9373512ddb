using System;

namespace Cube.Exceptions
{
  /// <summary>
  /// Network processing error
  /// </summary>
  public class CubeNetworkProcessingException : Exception
  {
    /// <summary>
    /// Initializes a new instance of the CubeNetworkProcessingException class.
    /// </summary>
    public CubeNetworkProcessingException(string message, Exception inner = null)
        : base(message, inner)
    { }
  }
}
