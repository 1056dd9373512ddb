/*
 * Abstract publication element for presence, adding an integer Priority.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Publication.Elements
{
	[HtmlConverter("IdentityToHtmlConverter")]
	public abstract class PresenceElement : PublicationElement
	{
                public int Priority;
	}
}
