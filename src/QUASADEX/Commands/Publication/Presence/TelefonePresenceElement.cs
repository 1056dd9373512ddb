/*
 * Describes a telephone presence. Each DIAL clause assigns its label to PhoneNumber, so when the
 * clause repeats only the last number remains.
 */
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Publication.Presence
	{
	/// <summary>
	/// Represents a telephone presence element.
	/// </summary>
	[SyntaxSpecification(@"
        {
            DIAL LabelSyntax . PhoneNumber = $ .
        }
    ")]
	public class TelefonePresenceElement : PresenceElement
		{
		#region Public Fields

		public object PhoneNumber;

		#endregion Public Fields
		}
	}
