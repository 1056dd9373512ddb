using System;

namespace Cube.Exceptions
{
  /// <summary>
  /// Only the message is kept, with no inner exception.
  /// </summary>
  public class NetworkSegmentAckTimeoutException : Exception
    {
    /// <summary>
    /// Initializes a new instance of the NetworkSegmentAckTimeoutException class.
    /// </summary>
    public NetworkSegmentAckTimeoutException(string message)
      : base(message)
    {
    }
  }
}
