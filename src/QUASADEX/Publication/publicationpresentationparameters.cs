using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Common;

using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using Security;

namespace QUASADEX.Publication
{
	/// <summary>
	/// Provides a reference implementation for the
	/// given IPublicationHtmlParameters data object.
	/// </summary>
	/// <remarks>
	/// This class is an abstract class.
	/// </remarks>
	public abstract class PublicationHtmlParameters :
		QUASADEX.Interfaces.IPublicationHtmlParameters
	{
		/// <summary>
		/// The base class answers null for the identifiers and catalog URI, so a subclass that does
		/// not override them yields no values for the renderer.
		/// </summary>
		public virtual string PublicationIdentifier
		{
			get { return null; }
		}
		public virtual string DocumentIdentifier
		{
			get { return null; }
		}
		public virtual string CatalogURI
		{
			get { return null; }
		}

		/// <summary>
		/// Empty by default; only subclasses that carry extra rendering parameters return any.
		/// </summary>
		public virtual IEnumerable<object> GetRenderingParameters()
		{
			yield break;
		}

		public abstract IEnumerable<object> Items
		{
			get;
		}
		public abstract Stream Content
		{
			get;
		}
		public abstract object ContentType
		{
			get;
		}
	}
	/// <summary>
	/// Provides a reference implementation for the
	/// given IPublicationHtmlParameters.
	/// </summary>
	/// <remarks>
	/// This class is used to generate a default view.
	/// </remarks>
	public class PublicationHtmlDefaultParameters :
		PublicationHtmlParameters
	{
		public override IEnumerable<object> Items
		{
			get
			{
				yield break;
			}
		}
		public override Stream Content
		{
			get { return (null); }
		}
		public override object ContentType
		{
			get { return null; }
		}
	}
	/// <summary>
	/// Provides a reference implementation for the
	/// given IPublicationHtmlParameters.
	/// </summary>
	/// <remarks>
	/// This class is used to generate a presentation for the
	/// given catalog search result.
	/// </remarks>
	public class PublicationHtmlCatalogResultParameters :
		PublicationHtmlParameters
	{
		/// <summary>
		/// Gets the catalog search result item to be rendered
		/// into the resulting presentation.
		/// </summary>
		public CatalogResultItem Item
		{
			get;
		}
		/// <summary>
		/// A result item without a descriptor yields an empty array rather than null, so callers
		/// can always enumerate Items.
		/// </summary>
		public override IEnumerable<object> Items
		{
			get
			{
				if (Item.Descriptor == null)
				{
					return new object[0];
				}
						
				return Item.Descriptor.Items;
			}
		}

		/// <summary>
		/// An instance of the PublicationHtmlCatalogResultParameters
		/// class.
		/// </summary>
		/// <param name="item">A CatalogResultItem.</param>
		public PublicationHtmlCatalogResultParameters(CatalogResultItem item)
		{
			this.Item = item;
		}
		public override Stream Content
		{
			// Each read builds a new MemoryStream over the item's bytes, so every caller gets its
			// own position starting at zero.
			get { return (this.GetContent()); }
		}
		public override object ContentType
		{
			get { return (this.Item.ContentType); }
		}

		private Stream GetContent()
		{
			return (new MemoryStream(this.Item.Content));
		}
	}
	/// <summary>
	/// Provides a reference implementation for the
	/// given IPublicationHtmlParameters.
	/// </summary>
	/// <remarks>
	/// This class is used to generate a presentation for the
	/// given catalog data object (typically on import).
	/// </remarks>
	internal class PublicationHtmlImportParameters :
		PublicationHtmlParameters
	{
		private Interfaces.ICatalogImportPublication _e;
		private List<object> _additionalitems;
		private List<object> _renderingparameters;
		private String _cataloguri;

		/// <summary>
		/// Items from the import publication come first, then those added through
		/// WithAdditionalItem, in the order they were added.
		/// </summary>
		public override IEnumerable<object> Items
		{
			get 
			{ 
				return (_e.Items.Concat(_additionalitems)); 
			}
		}
		public override String CatalogURI
		{
			// A catalog URI on the import publication takes precedence; the one passed to the
			// constructor is only a fallback when it is null.
			get { return (_e.CatalogURI ?? this._cataloguri); }
		}
		public override Stream Content
		{
			get { return (this._e.Content); }
		}
		public override object ContentType
		{
			get { return (this._e.ContentType); }
		}
		public override String PublicationIdentifier
		{
			get { return (this._e.PublicationIdentifier); }
		}
		public override string DocumentIdentifier
		{
			get { return (this._e.DocumentIdentifier); }
		}

		/// <summary>
		/// An instance of the PublicationHtmlImportParameters
		/// class.
		/// </summary>
		public PublicationHtmlImportParameters(Interfaces.ICatalogImportPublication e, String cataloguri)
		{
			_e = e;
			_additionalitems = new List<object>();
			_renderingparameters = new List<object>();
			_cataloguri = cataloguri;
		}

		/// <summary>
		/// Add an additional item to the presentation items.
		/// </summary>
		/// <returns>This instance with the additional item for parameter execution.</returns>
		public PublicationHtmlImportParameters WithAdditionalItem(object item)
		{
			_additionalitems.Add(item);
			return (this);
		}

		/// <summary>
		/// Rendering parameters from the import publication come before those added through
		/// AddRenderingParameter.
		/// </summary>
		public override IEnumerable<object> GetRenderingParameters()
		{
			return (_e.GetRenderingParameters().Concat(_renderingparameters));
		}

		/// <summary>
		/// Adds an additional rendering parameter
		/// </summary>
		public void AddRenderingParameter(object argument)
		{
			_renderingparameters.Add(argument);
		}
	}
}
