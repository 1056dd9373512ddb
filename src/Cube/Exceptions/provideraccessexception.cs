using Cube.Interface;
using System;

namespace Cube.Exceptions
{
  /// <summary>
  /// Generic provider operation error
  /// </summary>
  public class ProviderAccessException : ProviderException {
    /// <summary>
    /// The inner exception is optional.
    /// </summary>
    public ProviderAccessException(string message, Exception ex = null) 
      : base(message, ex) 
    {
      
    }
  }
}
