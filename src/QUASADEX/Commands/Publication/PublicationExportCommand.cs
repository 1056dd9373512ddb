using System.Linq;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Server;
using QUASADEX.Commands.Server.Results;
using QUASADEX.Commands.Session;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Represents the command to export objects from a publication within the targeted server.
	/// </summary>
	[SyntaxSpecification(@"
        {
            number . Source = MakeLong($) .
        |
            identifier-with-suffix . Source = Translate($) .
        |
            WITH CONTENT . IncludeContent = MakeLong(1) .
        |
            FROM ICommandWithPublicationResult . Source = $ .
        |
            TO NamespacePathSpecifier . Destination = $ .
        |
            REPLACE . ReplaceExisting = MakeLong(1) .
        }
    ")]
	public class PublicationExportCommand : PublicationCommand, ICommandWithStreamResult
		{
		#region Public Fields

		/// <summary>
		/// Gets the content address.
		/// </summary>
		public object Source;

		/// <summary>
		/// Gets the destination within the asset publication.
		/// </summary>
		public object Destination;

		/// <summary>
		/// Gets a flag indicating to export of contents as well.
		/// </summary>
		public object IncludeContent;

		/// <summary>
		/// Gets a flag indicating to overwrite any existing content in the destination location.
		/// </summary>
		public object ReplaceExisting;

		#endregion Public Fields
		}
	}
