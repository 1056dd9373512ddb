/*
 * Declares a single-call storage query that returns stream information for a locator.
 */
using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Storage.Results;

namespace QUASADEX.Interfaces.Operations {
  [ ObjectFactory ]
  public interface
  IStorageQueryOperation {
    /// <summary>
    /// The content key and protection are optional and default to null.
    /// </summary>
    StorageStreamInfoCollection Execute( StreamLocator locator, byte[] contentkey = null, object protection = null );
  }
}
