using Cube.Interface;
using System;

namespace Cube.Exceptions
{
  /// <summary>
  /// When reporting fails during provider flow, convey this error. Used
  /// internally in CUBE only.
  /// </summary>
  public class ProviderReportingException : ProviderException {
    /// <summary>
    /// Marks a failure of reporting, not of the provider operation itself.
    /// </summary>
    public ProviderReportingException(string message, Exception ex = null) 
      : base(message, ex) 
    {
      
    }
  }
}
