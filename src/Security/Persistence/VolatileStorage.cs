/*
 * In-memory storage: the data source is ignored and each call returns a new VolatileCatalog, so
 * separate opens share no catalog.
 */
using Security.Catalogs;
using Security.Interfaces;

namespace Security.Persistence
{
    public class VolatileStorage : Storage
    {
        public override ICatalog OpenCatalog(object datasource)
        {
            return new VolatileCatalog();
        }
    }
}
