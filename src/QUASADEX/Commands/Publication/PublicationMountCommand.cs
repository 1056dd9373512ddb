using Common;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Represents the command to mount a publication.
	/// </summary>
	[SyntaxSpecification(@"
        ICommandWithPublicationResult . Publication = $ .
    ")]
	public class PublicationMountCommand : PublicationCommand, ICommandWithResult
		{
		#region Public Fields

		/// <summary>
		/// Accesses the publication to mount.
		/// </summary>
		public object Publication;

		#endregion Public Fields
		}
	}
