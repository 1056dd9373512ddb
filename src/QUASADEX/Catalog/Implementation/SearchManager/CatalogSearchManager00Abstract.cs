/*
 * Abstract base for catalog search managers: it binds to an execution target through ManagerObject
 * and leaves GetSearchObjects, which maps digests to search objects within a cube storage, to
 * subclasses.
 */
using System.Collections.Generic;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using I = System.IO;

namespace QUASADEX.Catalog.Implementation.SearchManager {
  internal abstract class CatalogSearchManager00Abstract : ManagerObject, ICatalogSearchManager {

    public abstract IEnumerable<ICatalogSearchObject> GetSearchObjects(ICubeStorage catalog, IEnumerable<byte[]> digests);


    protected CatalogSearchManager00Abstract(IExecutionTarget et) : base(et) {
    }
   
  }
}
