using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Language.Syntax;
using Common;
using QUASADEX.Commands.Server.Results;
using QUASADEX.Commands.Session;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Publication.Elements
	{
	/// <summary>
	/// Represents the base class of all artifact publication elements.
	/// </summary>
	[SyntaxSpecification]
	public class InterchangeElement : PublicationElement
		{
		#region Public Constructors

		/// <summary>
		/// Carries no fields.
		/// </summary>
		public InterchangeElement()
			{
			}

		#endregion Public Constructors
		}
	}
