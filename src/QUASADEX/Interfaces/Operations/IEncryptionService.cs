/*
 * Declares a fluent encryption operation that the ObjectFactory attribute marks. Each With call
 * returns the operation type so settings can be chained, and Execute ends the chain with an
 * EncryptionResult.
 */
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Security;

namespace QUASADEX.Interfaces.Operations {
  [ ObjectFactory ]
  public interface
  IEncryptionCreateOperation {
    IEncryptionCreateOperation WithActor( object argument );

    IEncryptionCreateOperation WithContent( object argument );

    /// <summary>
    /// Read-only property of the same type that WithKeyContext accepts.
    /// </summary>
    IEncryptionKeyContext
    KeyContext {
      get;
    }

    IEncryptionCreateOperation WithKeyContext( IEncryptionKeyContext argument );

    IEncryptionCreateOperation WithRecipients( IEnumerable<object> arguments );

    /// <summary>
    /// Takes no argument, unlike WithRecipients.
    /// </summary>
    IEncryptionCreateOperation WithRecipientsOnly();

    EncryptionResult Execute();
  }
}
