/*
 * The last abstract layer of the search-object chain. It adds nothing to
 * CatalogSearchObject07Results.
 */
using QUASADEX.Catalog.Search.Implementation.SearchObject;

namespace QUASADEX.Catalog.Search.Implementation.SearchObject
{
	internal abstract class CatalogSearchObject0Z : CatalogSearchObject07Results
	{
        #region Construction and destruction interface.

        protected CatalogSearchObject0Z()
		{
		}

		#endregion
	}
}
