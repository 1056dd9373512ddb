/*
 * Holds the records that catalog operations return: detach results, search hits in raw, HTML and
 * URI forms, and service-locator and signature results. The hit types build on
 * CatalogResultItemHeader, and each constructor that takes another item first copies the header
 * fields through the base copy constructor, then adds its own fields.
 * CatalogDetachResultCollection exposes its array as its records.
 */
using System;
using System.Collections.Generic;

using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.Attributes;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Session;
using QUASADEX.Commands.Publication;

using Common;

namespace QUASADEX.Commands.Catalog.Results
	{
	public class CatalogDetachResult
		{
		public BinaryIdentifier AnchorKey;
		public BinaryIdentifier ContentKey;
		public string ContentType;
		}


	public class CatalogDetachResultCollection : RecordSource<CatalogDetachResult>
		{
		public CatalogDetachResult[] Items;


		/// <summary>
		/// Returns the Items array itself, so an unset array yields null rather than an empty
		/// sequence.
		/// </summary>
		public override IEnumerable<object> GetRecords()
			{
			return Items;
			}
		}


	[HtmlConverter("CatalogResultToHtmlConverter")]
	public class CatalogHtmlResultItem : CatalogResultItemHeader
		{
		public string PublicationIdentifier;
		public string DocumentIdentifier;
		public string BaseURI;
		public string HtmlContent;
		public string TitleContent;


		/// <summary>
		/// Copies only the header fields of the raw item, so Title, Content, Kinds and the other
		/// raw fields are not carried over.
		/// </summary>
		public CatalogHtmlResultItem(CatalogResultItem header) : base(header)
			{
			}
			
		public CatalogHtmlResultItem(CatalogHtmlResultItem other) : base(other)
			{
			this.PublicationIdentifier = other.PublicationIdentifier;
			this.DocumentIdentifier = other.DocumentIdentifier;
			this.BaseURI = other.BaseURI;
			this.HtmlContent = other.HtmlContent;
			}
		}


	public class CatalogResultItem : CatalogResultItemHeader
		{
		public string RawContentType;

		public string Title;
		public Byte[] Content;

		public bool IsPublication;

		public object[] Kinds;
		

		public CatalogResultItem()
			{
			}


		public CatalogResultItem Clone()
			{
			// MemberwiseClone makes a shallow copy: Content, Kinds and the Signatures list are
			// shared with the original, so changing their contents shows in both objects.
			return (CatalogResultItem) MemberwiseClone();
			}
		}


	[HtmlConverter("CatalogResultToHtmlConverter")]
	public class CatalogServiceLocatorResult
		{
		public TargetLocator[] Locators;
		public CatalogPublishResult[] Published;
		public DateTime LastAttachment;
		}


	public class CatalogSignatureResult
		{
		public int SignatureType;
		public object Signer;
		public string Identifier;
		public byte[] VerifyData;
		}


	[HtmlConverter("CatalogResultToHtmlConverter")]
	public class CatalogUriResultItem : CatalogHtmlResultItem
		{
		public string URI;
		public string Destination;
		public string PK20;

		public CatalogUriResultItem(
			CatalogHtmlResultItem header, 
			string uri, 
			QUASADEX.ContentType ctype,
			string baseuri,
			string destination) : base(header)
			{
			this.URI = uri;
			// A null content type keeps the value copied from the header.
			this.ContentType = ctype != null ? ctype : this.ContentType;
			this.BaseURI = baseuri;
			this.Destination = destination;
			// PK20 stays null when the header has no publication key.
			if( header.PublicationKey != null )
				{			
				this.PK20 = header.PublicationKey.ToString();
				}
			}
		}
	}
