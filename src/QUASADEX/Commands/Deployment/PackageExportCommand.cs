/*
 * Exports a package to a namespace destination, optionally in a named format and with its version.
 */
namespace QUASADEX.Commands.Deployment
{
	using QUASADEX.Attributes;
	using QUASADEX.Commands.Catalog;
	using QUASADEX.Interfaces;
	using Common;

	[SyntaxSpecification(@"
        {
            PackageReference . Package = $ .
        |
            number . Package = MakeLong($) .
        |
            identifier-with-suffix . Package = Translate($) .
        |
            FROM ICommandWithPackageResult . Package = $ .
        |
            TO NamespacePathSpecifier . Destination = $ .
        |
            FORMAT general-string . Format = MakeString($) .
        |
            WITH
            (
                VERSION . IncludeVersion = MakeLong(1) .
            )
        }
    ")]
	public class PackageExportCommand : PackageCommand, ICommandWithNamespaceResult, QUASADEX.Commands.ICommandWithResult, QUASADEX.Commands.ICommandBase
	{
		/// <summary>
		/// May hold a PackageReference, a MakeLong number, a Translate result or a command,
		/// depending on the clause; the last clause given wins.
		/// </summary>
		public object Package;
		public object Destination;
		public object Format;
		/// <summary>
		/// Null unless WITH VERSION stores MakeLong(1).
		/// </summary>
		public object IncludeVersion;
	}
}
