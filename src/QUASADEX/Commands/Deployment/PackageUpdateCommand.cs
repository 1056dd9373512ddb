/*
 * Updates a package named by reference or identifier, and defines the update mode types.
 */
using Common;
using System.Xml.Serialization;

using QUASADEX;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Language;
using QUASADEX.Commands.Deployment;

namespace QUASADEX.Commands.Deployment
{
	using QUASADEX.Commands.Deployment.SearchArguments;
	using QUASADEX.Commands.Deployment.Results;
	using QUASADEX.Attributes;

	[SyntaxSpecification(@"
        (
            PackageReference . Package = $ .
        |
            identifier-with-suffix . Package = Translate($) .
        )
    ")]
	public class PackageUpdateCommand : PackageCommand
		, QUASADEX.Interfaces.ICommandWithPackageResult
		, ICommandWithResult
		, ICommandBase
		, QUASADEX.Interfaces.ICommandWithNamespaceResult
	{
		/// <summary>
		/// Holds either a PackageReference or a Translate result, so consumers must handle both.
		/// </summary>
		public object Package;
	}

	public abstract class PackageUpdateMode
	{
	}

	/// <summary>
	/// Carries no state; PackageParameters stores a new one when UPDATE AUTO is parsed.
	/// </summary>
	public sealed class AutomaticPackageUpdateMode : PackageUpdateMode
	{
	}

}
