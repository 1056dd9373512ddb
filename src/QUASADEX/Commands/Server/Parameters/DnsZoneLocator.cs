using QUASADEX.Commands.Namespace.Parameters;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Server.Parameters
	{
	/// <summary>
	/// Represents a locator for a DNS Zone.
	/// </summary>
	[SyntaxSpecification(@"
        LabelSyntax . ZoneIdentifier = $ .
        (
            NamespacePathSpecifier . Argument = $ .
        |
            ON CatalogSpecifier . Argument = $ .
        |
            REDIRECT LabelSyntax . Redirect = $ .
        )
    ")]
	public class DnsZoneLocator
        {
		/// <summary>
		/// Accesses the optional zone identifier associated with the locator.
		/// </summary>
		public object ZoneIdentifier;


		/// <summary>
		/// Accesses the locator for the DNS zone server definition.
		/// </summary>
		public object Argument;

		/// <summary>
		/// Accesses the optional label of the redirected DNS zone.
		/// </summary>
		public object Redirect;
        }
	}
