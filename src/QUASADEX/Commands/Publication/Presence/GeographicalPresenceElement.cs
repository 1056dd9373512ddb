using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Publication.Presence
	{
	/// <summary>
	/// Represents a geographical presence element.
	/// </summary>
	[SyntaxSpecification]
	public class GeographicalPresenceElement : PresenceElement
		{
		}
	}
