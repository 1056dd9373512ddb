/*
 * Declares a fluent operation that builds a publication from an actor, an access control, a
 * catalog and a sequence of items, with Execute returning an IPublicationRecord.
 */
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;

namespace QUASADEX.Interfaces.Operations {
  [ ObjectFactory ]
  public interface
  IPublicationCreateOperation {
    IPublicationCreateOperation WithActor( object argument );

    IPublicationCreateOperation WithAccessControl( object argument );

    IPublicationCreateOperation WithCatalog( object argument );

    IPublicationCreateOperation WithItems( IEnumerable<object> argument );

    IPublicationRecord Execute();
  }
}
