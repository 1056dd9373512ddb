using System;

namespace Cube.Exceptions
{
  /// <summary>
  /// Network serialization or deserialization error
  /// </summary>
  public class CubeNetworkSerializationException : Exception
  {
    /// <summary>
    /// Initializes a new instance of the CubeNetworkSerializationException class.
    /// </summary>
    public CubeNetworkSerializationException(string message, Exception inner = null)
        : base(message, inner)
    { }
  }
}
