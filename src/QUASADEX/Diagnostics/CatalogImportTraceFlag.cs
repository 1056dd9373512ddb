/*
 * Declares an empty base class and thirteen empty subclasses, each deriving directly from
 * CatalogImportTraceFlag. The types carry no members, so a type check against the base also
 * matches every subclass.
 */
namespace QUASADEX.Diagnostics
{
	/// <summary>
	/// Root of this hierarchy, and the only type here that has no base in this namespace.
	/// </summary>
	public class CatalogImportTraceFlag
	{ }

	public class CatalogImportEventsTraceFlag : CatalogImportTraceFlag
	{ }

	public class CatalogImportStateTraceFlag : CatalogImportTraceFlag
	{ }

	public class CatalogImportVerboseTraceFlag : CatalogImportTraceFlag
	{ }

	public class CatalogImportPublicationTraceFlag : CatalogImportTraceFlag
	{ }

	public class CatalogImportContentReadTraceFlag : CatalogImportTraceFlag
	{ }

	public class CatalogImportPublicationHtmlTraceFlag : CatalogImportTraceFlag
	{ }

	public class CatalogImportContentWriteTraceFlag : CatalogImportTraceFlag
	{ }

	public class CatalogImportAttachTraceFlag : CatalogImportTraceFlag
	{ }

	public class CatalogImportUnresolvedTraceFlag : CatalogImportTraceFlag
	{ }

	public class CatalogImportOmitMicroDataTraceFlag : CatalogImportTraceFlag
	{ }

	public class CatalogImportKeywordsTraceFlag : CatalogImportTraceFlag
	{ }

	public class CatalogImportReferencesTraceFlag : CatalogImportTraceFlag
	{ }

	/// <summary>
	/// Derives from CatalogImportTraceFlag like its siblings, even though its name has no Import
	/// part.
	/// </summary>
	public class CatalogKeywordIndexTraceFlag : CatalogImportTraceFlag
	{ }
}
