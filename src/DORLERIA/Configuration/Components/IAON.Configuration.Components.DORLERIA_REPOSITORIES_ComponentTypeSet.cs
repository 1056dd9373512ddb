/*
 * Keeps a private static array of six repository types: a manager, retention parameters, list
 * extensions and three interfaces. Constructing an instance does no work.
 */
namespace DORLERIA.Configuration.Components {
	using System;
	
	internal class DORLERIA_REPOSITORIES_ComponentTypeSet {
		private static readonly Type[] _types = new Type[]
		{
			typeof(global::DORLERIA.Repositories.RepositoryManager),
			typeof(global::DORLERIA.Repositories.Data.RepositoryRetentionParameters),
			typeof(global::DORLERIA.Repositories.RepositoryListExtensions),
			typeof(global::DORLERIA.Repositories.IRepositoryMonitor),
			typeof(global::DORLERIA.Repositories.IRepositoryConnectivity),
			typeof(global::DORLERIA.Repositories.IRetentionControl),
		};
		
		public DORLERIA_REPOSITORIES_ComponentTypeSet() {
		}
	}
}
