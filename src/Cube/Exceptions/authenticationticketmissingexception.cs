using System;

namespace Cube.Exceptions {
  /// <summary>
  /// If we didn't provide an authentication ticket when initializing
  /// the operation, it's probably a timing issue specific to the
  /// application.
  /// </summary>
  public class AuthenticationTicketMissingException : Exception {
    /// <summary>
    /// Only the message is kept, with no inner exception.
    /// </summary>
    public AuthenticationTicketMissingException(string message) : base(message) { }
  }
}
