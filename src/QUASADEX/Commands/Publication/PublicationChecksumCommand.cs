using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Publication.Abstract;
using QUASADEX.Commands.Server.Results;
using QUASADEX.Commands.Session;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Represents the command to compute the checksum of a publication.
	/// </summary>
	public class PublicationChecksumCommand : PublicationCommand, ICommandWithResult
		{
		#region Public Fields

		/// <summary>
		/// Accesses the publication argument.
		/// </summary>
		public object Argument;

		#endregion Public Fields
		}
	}
