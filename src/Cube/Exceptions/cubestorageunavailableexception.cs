using Cube.Interface;
using System;

namespace Cube.Exceptions
{
  /// <summary>
  /// The node that was requested to store may have been falsely
  /// classified as account administration node or certificate
  /// administration node.
  /// </summary>
  public class CubeStorageUnavailableException : Exception, IExceptionWithErrorCode {
    public ErrorCode Code { get; }

    /// <summary>
    /// Code is fixed at construction and read through IExceptionWithErrorCode.
    /// </summary>
    public CubeStorageUnavailableException(ErrorCode code, string message, Exception inner = null) 
      : base(message, inner) {
      this.Code = code;
    }
  }
}
