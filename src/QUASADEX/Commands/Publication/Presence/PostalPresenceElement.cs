using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Language.Syntax;
using QUASADEX.Serialization;
using Common;

namespace QUASADEX.Commands.Publication.Presence
	{
	/// <summary>
	/// Represents a component of an postal address specifier.
	/// </summary>
	[SyntaxSpecification]
	public class PostalPresenceElement : PresenceElement
		{
		}
	}
