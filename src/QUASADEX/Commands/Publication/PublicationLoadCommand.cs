using Common;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Represents the command to mount a publication.
	/// </summary>
	[SyntaxSpecification(@"
        (
            FROM ICommandWithPublicationResult . Source = $ .
        |
            identifier-with-suffix . Source = Translate($) .
        |
            FILE NamespacePathSpecifier . Source = $ .
        )
    ")]
	public class PublicationLoadCommand : PublicationCommand, ICommandWithPublicationResult, ICommandWithContentResult
		{
		#region Public Fields

		/// <summary>
		/// Accesses the address of the manifest to load.
		/// </summary>
		public object Source;

		/// <summary>
		/// Accesses the flag indicating to wrap the result in a PublicationLoadResult object.
		/// </summary>
		public bool WrapResult;

		/// <summary>
		/// Not assigned by the grammar.
		/// </summary>
		public object Actor;

		#endregion Public Fields
		}
	}
