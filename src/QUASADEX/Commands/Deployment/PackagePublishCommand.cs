/*
 * Defines the grammar for publishing a deployment package and stores the parsed source,
 * destination catalog, actor and permission as plain fields on the command.
 */
using Common;
using System.Xml.Serialization;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX;
using System.Security.Cryptography;

namespace QUASADEX.Commands.Deployment
{
	using QUASADEX.Attributes;

	/// <summary>
	/// TO and ON both set Destination, and any number of source forms overwrite Source. The last
	/// one parsed wins.
	/// </summary>
	[HelpDescription("Publishes a deployment package.")]
	[SyntaxSpecification(@"
        {
            FROM ICommandWithPackageResult . Source = $ .
        |
            identifier-with-suffix . Source = Translate($) .
        |
            number . Source = MakeLong($) .
        |
            TO
            CatalogSpecifier . Destination = $ .
        |
            ON
            CatalogSpecifier . Destination = $ .
        |
            AS
            IdentitySpecifier . Actor = $ .
        |
            PERMISSION
            PermissionSpecifier . Permission = $ .
        }
    ")]
	public class PackagePublishCommand : PackageCommand
	{
		/// <summary>
		/// Its type depends on the clause that set it: a command result, a translated identifier,
		/// or a long made from a number. It stays null if no source is given.
		/// </summary>
		public object Source;
		/// <summary>
		/// This stays null when neither TO nor ON appears.
		/// </summary>
		public object Destination;
		public object Actor;
		public object Permission;
	}
}
