/*
 * Carries a publication's validity window as two serialized timestamps plus a kind string,
 * rendered to HTML by the named converter.
 */
using System;
using QUASADEX.Attributes;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Publication.Elements
	{
	/// <summary>
	/// Manages the expiration date and time of the publication.
	/// </summary>
	[SerializationSyntax(SyntaxIdentifier.ExpirationElement)]
	[HtmlConverter( "PublicationRecordToHtmlConverter" ) ]
	public class ExpirationElement : PublicationElement
		{
		#region Public Fields

		/// <summary>
		/// Tags 1 to 3 fix the serialized order of start, end and kind.
		/// </summary>
		[SerializationSyntax(1)]
		public DateTime StartTime;

		[SerializationSyntax(2)]
		public DateTime EndTime;

		[SerializationSyntax(3)]
		public string Kind;

		#endregion Public Fields
		}
	}
