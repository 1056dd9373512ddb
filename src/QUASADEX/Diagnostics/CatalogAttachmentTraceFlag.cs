/*
 * Declares one empty standalone class with no members or base type.
 */
namespace QUASADEX.Diagnostics
{
	public class CatalogAttachmentTraceFlag
	{ }
}
