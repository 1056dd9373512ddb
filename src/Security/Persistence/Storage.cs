/*
 * Base for storage back ends: opening a catalog fails with NotSupportedException unless a subclass
 * accepts the data source, and subclasses call this as their fallback.
 */
using System;
using Security.Interfaces;

namespace Security.Persistence
{
    public abstract class Storage : ISecurityStorage
    {
        public virtual ICatalog OpenCatalog(object datasource)
        {
            throw new NotSupportedException($"Error E2060-13: datasource [{datasource}] is not supported.");
        }
    }
}
