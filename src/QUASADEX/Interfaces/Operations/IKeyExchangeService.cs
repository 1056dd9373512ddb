/*
 * Declares a fluent key exchange operation. With calls set the actor, anchor, catalog, recipients
 * and cryptograms, and Grant ends the chain.
 */
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;

namespace QUASADEX.Interfaces.Operations {
  [ ObjectFactory ]
  public interface
  IKeyExchangeOperation {
    IKeyExchangeOperation WithActor( object argument );

    IKeyExchangeOperation WithAnchor( object argument );

    IKeyExchangeOperation WithCatalog( object argument );

    /// <summary>
    /// Recipients can be given as a sequence here or one at a time through WithRecipient.
    /// </summary>
    IKeyExchangeOperation WithRecipients( IEnumerable<object> arguments );

    IKeyExchangeOperation WithRecipient( object argument );

    IKeyExchangeOperation WithCryptograms( IEnumerable<object> arguments );

    /// <summary>
    /// Returns void, so no outcome comes back to the caller.
    /// </summary>
    void Grant();
  }
}
