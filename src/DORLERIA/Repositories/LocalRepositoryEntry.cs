using DORLERIA.Repositories.Abstract;
using System;
using System.Reflection;

namespace DORLERIA.Repositories
{
    /// <summary>
    /// Defines the local repository instance. The repository location for the local
    /// repository is always ".".
    /// </summary>
    internal class LocalRepositoryEntry : RepositoryEntry
    {
        /// <summary>
        /// Every local entry uses the location ".".
        /// </summary>
        public LocalRepositoryEntry(RepositoryManager manager) : base(manager , ".")
        {
        }

        /// <summary>
        /// Returns the local stream cache if it supports the requested service.
        /// </summary>
        public override void GetRepositoryService<T>(out T result , IRepositoryAccessContext rac)
        {
            // The cache is tested against T at run time, so any interface it implements can be
            // requested.
            var instance = (Object)Manager.LocalStreamCache;

            if (typeof(T).IsAssignableFrom(instance.GetType()))
            {
                result = (T)instance;
            }
            else
            {
                // Unsupported service types throw rather than returning null.
                throw new NotSupportedException($"E4374-21: DORLERIA repository local service [{typeof(T)}] was not supported.");
            }
        }
    }
}
