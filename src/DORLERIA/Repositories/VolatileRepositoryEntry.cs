/*
 * Repository entry with host name "#", so its Location is "cube:#". It serves the manager's
 * VolatileStore for any requested type that the store's runtime type can be assigned to, and
 * throws NotSupportedException for any other type.
 */
using System;
using DORLERIA.Repositories.Abstract;

namespace DORLERIA.Repositories
{
    /// <summary>
    /// Represents the repository entry that serves the manager's volatile store.
    /// </summary>
    internal class VolatileRepositoryEntry : RepositoryEntry
    {
        public VolatileRepositoryEntry(RepositoryManager manager)
            : base(manager, "#")
        {
        }

        public override void GetRepositoryService<T>(out T result, IRepositoryAccessContext rac)
        {
            object svc = Manager.VolatileStore;
            if (typeof(T).IsAssignableFrom(svc.GetType()))
            {
                result = (T)svc;
            }
            else
            {
                throw new NotSupportedException("E4375-01: DORLERIA repository volatile service [" + typeof(T) + "] was not supported.");
            }
        }
    }
}
