/*
 * Holds the ordered list of items that form a publication descriptor. Items come from the default
 * constructor plus WithItem calls, or from a filtered sequence passed to the second constructor.
 */
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Attributes;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Session;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Represents a sequence of elements to digital sign.
	/// </summary>
	[SerializationSyntax(SyntaxIdentifier.PublicationDescriptor)]
	[HtmlConverter("PublicationRecordToHtmlConverter")]
	public class PublicationDescriptor : ISerializableContent
		{
		#region Public Constructors

		public PublicationDescriptor()
			{
			Items = new List<object>();
			}

		[GeneratorIgnore]
		public PublicationDescriptor(IEnumerable<object> list)
			{
			// Drops every IPublicationRecordAnnotation and keeps order, so [a, note, b] becomes
			// [a, b]. A null list makes Where throw ArgumentNullException.
			Items = list.Where( e => !(e is IPublicationRecordAnnotation) ).ToList();
			}
		#endregion Public Constructors

		#region Public Fields

		[SerializationSyntax(1)]
		public List<object> Items;

		#endregion Public Fields

		#region Public Methods

		/// <summary>
		/// Adds an item to the descriptor.
		/// </summary>
		public PublicationDescriptor WithItem( object item )
			{
			Items.Add( item );

			// Returning this allows chained calls such as new
			// PublicationDescriptor().WithItem(a).WithItem(b).
			return this;
			}

		#endregion Public Methods
		}
	}
