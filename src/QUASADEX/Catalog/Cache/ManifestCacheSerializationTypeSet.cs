using QUASADEX.Commands.Catalog.Cache;
using Common;

using System;
using System.Collections.Generic;

namespace QUASADEX.Catalog.Cache
{
	/// <summary>
	/// Adding a binding type here is required before it can be written or read by the cache file
	/// store.
	/// </summary>
	internal class ManifestCacheSerializationTypeSet
		: ITypeSet
	{
		/**
		 * Master list of all binding types.
		 */
		private static readonly Type[]
			_types =
		{
			typeof(ManifestCacheBinding),
		}
		;

		//

		/**
		 * Interface method that simply returns the above types.
		 */
		public IEnumerable<Type> GetTypes()
		{
			return _types;
		}
	}
}
