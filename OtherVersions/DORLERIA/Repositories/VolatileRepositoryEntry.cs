/*
 * Repository entry for host name "#" whose only service is the manager's volatile store.
 */
using DORLERIA.Repositories.Abstract;
using Common;
using System;

namespace DORLERIA.Repositories
{
	class VolatileRepositoryEntry : RepositoryEntry
	{
		public VolatileRepositoryEntry(RepositoryManager manager)
			: base(manager, "#")
		{
		}

		public override void GetRepositoryService<T>(out T result, IRepositoryAccessContext rac)
		{
			object handle = Manager.VolatileStore;

			// Returns the store for any T its runtime type is assignable to; otherwise throws
			// NotSupportedException.
			if(typeof(T).IsAssignableFrom(handle.GetType()))
			{
				result = (T)handle;
			}
			else
			{
				throw new System.NotSupportedException($"E4375-01: DORLERIA repository volatile service [{typeof(T)}] was not supported.");
			}
		}
	}
}
