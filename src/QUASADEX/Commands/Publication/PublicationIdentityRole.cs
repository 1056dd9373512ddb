/*
 * Abstract base for publication identity roles. ToString returns only the concrete subclass name.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Publication
	{
	[HtmlConverter( "PublicationRecordToHtmlConverter" ) ]
	public abstract class PublicationIdentityRole
        {
		#region Public Methods

		public override string ToString() => GetType().Name;
		#endregion Public Methods
		}
	}
