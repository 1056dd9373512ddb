/*
 * Describes a network presence through AT and KIND label clauses, which may appear in any order
 * and repeat. Each later clause overwrites the earlier value.
 */
using System.Reflection.Emit;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.ContentTypes.Text;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Publication.Presence
	{
	/// <summary>
	/// Represents a network presence element.
	/// </summary>
	[SyntaxSpecification(@"
            {
                AT LabelSyntax . Locator = $ .
            |
                KIND LabelSyntax . Kind = $ .
            }
        ")]
	public class NetworkPresenceElement : PresenceElement
		{
		#region Public Fields

		public object Locator;

		/// <summary>
		/// Kind is null when no KIND clause was parsed.
		/// </summary>
		public object Kind;
		#endregion Public Fields
		}
	}
