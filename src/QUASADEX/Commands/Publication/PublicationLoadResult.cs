using QUASADEX.Attributes;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Represents the result of the publication load command.
	/// </summary>
	[HtmlConverter( "PublicationRecordToHtmlConverter" ) ]
	public class PublicationLoadResult
		{
		#region Public Fields

		/// <summary>
		/// Gets the publication record.
		/// </summary>
		public object Record;

		#endregion Public Fields
		}
	}
