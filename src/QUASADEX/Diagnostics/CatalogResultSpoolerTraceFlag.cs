/*
 * Declares an empty base class and one empty subclass of it.
 */
namespace QUASADEX.Diagnostics
{
	public class CatalogResultSpoolerTraceFlag
	{ }

	public class CatalogResultSpoolerEventsTraceFlag : CatalogResultSpoolerTraceFlag
	{ }
}
