/*
 * Declares an operation that enumerates a located stream as a sequence of byte arrays.
 */
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;

namespace QUASADEX.Interfaces.Operations {
  [ ObjectFactory ]
  public interface
  IStorageTransferEnumerateOperation {
    IEnumerable<byte[]> Enumerate( StreamLocator locator );
  }
}
