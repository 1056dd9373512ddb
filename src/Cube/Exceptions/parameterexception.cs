using Cube.Interface;
using System;

namespace Cube.Exceptions {
  /// <summary>
  /// General purpose exception for provider errors; can be initialized with inner exception
  /// to preserve stack information and where the display of inner exceptions of this type
  /// is desired.
  /// </summary>
  public class ParameterException : ArgumentException, IProviderException {
    /// <summary>
    /// ArgumentException-based, yet tagged IProviderException so both kinds of handler can find it.
    /// </summary>
    public ParameterException(string message, Exception inner = null) 
      : base(message, inner) {
    }
  }
}
