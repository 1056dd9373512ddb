/*
 * Base for database-backed catalogs. ShowSQL reports whether the database trace flag is enabled.
 */
using Security.Interfaces;
using Security.Interfaces.Catalogs;
using Common;
using Security.Diagnostics;

namespace Security.Catalogs
{
	internal abstract class DatabaseCatalog : Abstract.Catalog
	{
		protected bool ShowSQL => ClassTrace.IsTraceEnabled(typeof(KeyCatalogDatabaseTraceFlag));

		protected DatabaseCatalog()
		{
		}
	}
}
