using Cube.Interface;
using System;

namespace Cube.Exceptions {
  /// <summary>
  /// Thrown when exhausting all attempts to transmit a message to the consensus and
  /// receive a valid response.
  /// </summary>
  public class ConsensusExhaustedException : Exception, IExceptionWithErrorCode {
    public ErrorCode Code { get;  }

    /// <summary>
    /// Code is set once at construction and is read-only after.
    /// </summary>
    public ConsensusExhaustedException(ErrorCode code, string message) : base(message) {
      this.Code = code;
    } 
  }
}
