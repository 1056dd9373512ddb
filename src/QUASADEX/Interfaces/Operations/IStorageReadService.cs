/*
 * Declares a storage read operation that returns a Stream for a locator.
 */
using System.IO;

using Common;

using QUASADEX.Commands;

namespace QUASADEX.Interfaces.Operations {
  [ ObjectFactory ]
  public interface
  IStorageReadOperation {
    /// <summary>
    /// Protection can be set here in the chain or passed straight to ReadStream.
    /// </summary>
    IStorageReadOperation WithProtection( object argument );

    Stream ReadStream( StreamLocator locator, byte[] contentkey = null, object protection = null );
  }
}
