/*
 * Imports one XHTML document into the catalog. It parses the stream into an XmlDocument and
 * requires the publication identifier and relative docid META elements. It then builds a primary
 * publication, with an optional ACL read from META, and adds the title, description, keywords and
 * pass-through META values to it. Links in a and img elements are queued on the context during
 * import and are checked again later through ValidateLinks. Micro-data publications are built
 * lazily from schema.org Article items, with a fallback built from the docid. GenerateContent
 * serializes the DOM and then releases it, so all DOM work must happen before the primary
 * publication pulls its content.
 */
using Common;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using QUASADEX.Catalog.Import.Data;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Converter;
using QUASADEX.Interfaces;
using Serialization.MicroData;
using QUASADEX.Exceptions;

namespace QUASADEX.Catalog.Import.Handlers
{
	//=====================================================================
	internal class HtmlImportHandler : CatalogImportHandlerBase, ICatalogImportLinkValidation
	{
		/// <summary>
		/// META names forwarded unchanged to the rendering pipeline. The lookup in
		/// ProcessMetaElement is exact and case-sensitive.
		/// </summary>
		private static readonly HashSet<String> _passmeta = new HashSet<string>(new String[]
		{
			"quasadex:document:product-name", "quasadex:publication:identifier",
		});
		
		private XmlDocument _dom;
		private XmlNamespaceManager _nm;
		/// <summary>
		/// Set by ValidateMeta. After a successful ValidateMeta, both hold non-blank text.
		/// </summary>
		private String _publid, _docid;
		/// <summary>
		/// Stays null when neither access-control META element has content. BuildPublication hands
		/// it on either way.
		/// </summary>
		private IAccessControlList _acl;

		private TitleElement _title;
		/// <summary>
		/// Extraction is deferred until MicroData is first read. Import reads it only after all
		/// META elements, including keywords, are processed. The Lazy caches the array, so later
		/// reads return the same publications.
		/// </summary>
		private Lazy<ICatalogImportPublication[]> _microdata;
		/// <summary>
		/// Ensures ValidateLinks does its work only once per handler.
		/// </summary>
		private bool _validated = false;
		/// <summary>
		/// Acts as a set: each keyword's value is always 1, so duplicates collapse to one entry.
		/// Every entry is copied to each micro-data publication.
		/// </summary>
		private readonly Dictionary<String, Int64> _keywords;
		/// <summary>
		/// Gives micro-data publications the suffixes __0, __1, and so on, in build order.
		/// </summary>
		private int _microdataindex;
		
		//=====================================================================
		protected PrimaryCatalogPublication Primary { get; private set; }
		protected ICatalogImportPublication[] MicroData => _microdata.Value;

		//=====================================================================
		public HtmlImportHandler(ICatalogImportContext context) : base(context)
		{
			_dom = new XmlDocument(); _dom.PreserveWhitespace = true;
			_nm = new XmlNamespaceManager(_dom.NameTable);
			// Every XPath here uses the html prefix, so elements must be in the XHTML namespace. A
			// document without that namespace matches nothing and fails the mandatory META check.
			_nm.AddNamespace("html","http://www.w3.org/1999/xhtml");

			_keywords = new Dictionary<String, Int64>();
			_microdata = new Lazy<ICatalogImportPublication[]>(()=>GenerateMicroData().ToArray());
		}

		//=====================================================================
		[Conditional("DEBUG")]
		private void TraceContent()
		{
			// Dumps the indented DOM to the debug log only when a subclass sets ShowContent, and
			// only in DEBUG builds.
			if (true == ShowContent)
			{
				var content = new StringBuilder();
				using (var writer = System.Xml.XmlWriter.Create(content, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
				{
					_dom.WriteTo(writer);
				}
				Log.CreateDebug().WithHeader("M2224-06: catalog import ["+this+"] "+RelativePath.Quote()+":").WithData(content).Submit();
			}
		}

		//=====================================================================
		public override IEnumerable<ICatalogImportPublication> Import(Stream content, ContentType contenttype, string relativepath)
		{
			List<ICatalogImportPublication> products = new List<ICatalogImportPublication>();

			// Enumerating the base iterator is what sets RelativePath. Because it yields nothing,
			// products starts empty.
			foreach (ICatalogImportPublication p in base.Import(content, contenttype, relativepath))
			{
				products.Add(p);
			}

			try
			{
				Trace("M3388-05: HTML import "+RelativePath.Quote()+" ...");
				// The order matters. ValidateMeta needs the loaded DOM, BuildPublication needs
				// _publid, _docid and _acl from ValidateMeta, and the steps after it add items to
				// Primary.
				LoadContent(content);
				ValidateMeta();
				Primary = BuildPublication(contenttype);

				String text;
				// _title is also what allows the automatic micro-data fallback later.
				if (true == GetElementText("/html:html/html:head/html:title", out text))
				{
					_title = new TitleElement(text);
					Primary.Descriptor.Items.Add(_title);
				}

				if (true == this.GetMetaContent("description", out text))
				{
					var description = new DescriptionElement { Content = new TextContentSpecifier(text) };
					Primary.Descriptor.Items.Add(description);
				}

				String xpath = "/html:html/html:head/html:meta";
				// Every META element is passed on, including the mandatory ones. This lets
				// ProcessMetaElement rewrite the data-context URI in the DOM and forward the
				// pass-through names.
				foreach (XmlElement meta in _dom.SelectNodes(xpath, _nm))
				{
					ProcessMetaElement(meta);
				}
				// Here the queueing result for each link is ignored. Validity is judged later in
				// ValidateLinks.
				this.ForEachLink(QueueLink);

				products.Add(Primary);
				// Reading MicroData triggers the lazy extraction here, after keyword collection,
				// so every micro-data publication receives the keywords.
				products.AddRange(this.MicroData);
			}
			catch(Exception E)
			{
				// The failure is logged with its exception and rethrown unchanged. The finally
				// trace runs on both success and failure, with whatever was collected so far.
				Warning("W3410-01: HTML import "+RelativePath.Quote()+" failed ["+E.GetType().Name+"]:", E);
				throw;
			}
			finally
			{
				Trace("W3410-02: HTML import "+RelativePath.Quote()+" completed:",products.ToSeparatorList());
			}

			return products;
		}

		//=====================================================================
		private void LoadContent(Stream content)
		{
			// XmlDocument.Load throws on input that is not well-formed XML. Import logs that
			// exception and rethrows it.
			_dom.Load(content);
			TraceContent();
		}

		private void ValidateMeta()
		{
			// Both identifiers are required. A missing element or a blank content attribute aborts
			// the import with a PublicationImportException.
			if (!this.GetMetaContent("quasadex:publication:identifier", out _publid))
			{
				throw new PublicationImportException("E2131-04: missing mandatory META element "+"quasadex:publication:identifier".Quote()+".");
			}
			
			if (!this.GetMetaContent("quasadex:relative:docid", out _docid))
			{
				throw new PublicationImportException("E2131-05: missing mandatory META element "+"quasadex:relative:docid".Quote()+".");
			}
			
			string readers, writers;
			this.GetMetaContent("quasadex:access-control:read", out readers);
			this.GetMetaContent("quasadex:access-control:write", out writers);

			// An ACL is created only when at least one of the read and write META elements has
			// content. The side that is absent is left unset on the ACL.
			if (null != readers || null != writers)
			{
				IAccessControlList acl;
				ObjectFactory.CreateInstance(out acl, Context.GetService<IExecutionTarget>());
				if (null != readers) acl.SetReaders(readers);
				if (null != writers) acl.SetWriters(writers);
				_acl = acl;
			}
		}

		/// <summary>
		/// Only the first META with an exactly matching name counts, and blank content is treated
		/// as absent. For example, content="  " makes this return false with content null.
		/// </summary>
		private bool GetMetaContent(String name, out String content)
		{
			String xpath = "/html:html/html:head/html:meta[@name="+name.Quote()+"]";

			content = null;
			var meta = _dom.SelectNodes(xpath, _nm).OfType<XmlElement>().FirstOrDefault();
			if (null!=meta)
			{
				content = meta.GetAttribute("content");
				if (true == String.IsNullOrWhiteSpace(content)) content = null;
			}

			return null!=content;
		}

		//=====================================================================
		/// <summary>
		/// Process META elements in the head of the HTML document to:
		///		- Validating publication URIs to make sure that they are not
		///		effected by the URL mapping remapping on the consortium.
		///		This includes publication identifier and routing
		///		URIs for accesing dynamic objects.
		///		
		///		- Index keywords from META elements.
		/// </summary>
		private void ProcessMetaElement(XmlElement element)
		{
			String name = element.GetAttribute("name");
			String content = element.GetAttribute("content");

			// The adjusted URI is written back into the DOM element, so the serialized content
			// carries the destination's URI.
			if (name == "quasadex:data-context-uri")
			{
				if (this.AdjustDynamicPublicationURI(ref content))
				{
					element.SetAttribute("content",content);
				}
			}
			// This is a separate if rather than part of the chain. The if/else-if chain starts at
			// the package reference below.
			if (name == "keywords")
			{
				this.ProcessMetaKeywords(content);
			}

			// package reference
			if (name == "quasadex:package:reference")
			{
				// A malformed package name is logged and skipped without failing the import.
				if (NameValidation.ValidateAssemblyName(content))
				{
					Primary.AddRenderingParameter(new PackageReference(content));
				}
				else
				{
					Log.Warning("[{0}] malformed package reference ignored.",this);
				}
			}
			// pass information to rendering pipeline
			else if (_passmeta.Contains(name))
			{
				Primary.AddRenderingParameter(new MetaElementImport(name,content));
			}
		}

		private void ProcessMetaKeywords(String content)
		{
			// Splits on whitespace only, so commas stay part of a keyword. For example, "a, b c"
			// yields "a,", "b" and "c".
			var keywords = content.Split(new Char[] {' ', '\t', '\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);
			Trace("R3388-04: HTML import keywords ("+keywords.ToSeparatorList()+").");

			foreach (var k in keywords)
			{
				this._keywords[k] = 1;
			}
		}

		//=====================================================================
		private Boolean AdjustDynamicPublicationURI(ref String content)
		{
			// The URI must parse into exactly three locators, and the third encodes the
			// publication URI and id. Any other count throws and aborts the whole import.
			var locators = PathBuilder.Parse(content).ToArray();
			if (3 != locators.Length) throw new CatalogImportException("E2639-17: catalog import dynamic URI malformed.");

			String publication_uri;
			String publication_id;
			CommonConverters.DynamicUriConverter.DecodePublicationLocator(locators[2], out publication_uri, out publication_id);

			// When the encoded URI differs from the destination's, the URI is rebuilt with the
			// destination URI and the same publication id. Returning true tells the caller to
			// write it back.
			if (publication_uri != Context.Destination.URI)
			{
				publication_uri = Context.Destination.URI;
				content = CommonConverters.DynamicUriConverter.BuildDynamicURIForPublication(publication_uri, publication_id);
				return true;
			}
			else return false;
		}

		//=====================================================================
		private IEnumerable<ICatalogImportPublication> GenerateMicroData()
		{
			var products = new MicroDataExtractor().Extract(_dom)
				.Where(me=>me.itemtype=="http://schema.org/Article")
				.Select(me=>BuildMicroDataPublication(me))
				.ToArray();
			
			// Without any Article items, the code falls back to one publication built from the
			// docid. That fallback itself needs a title.
			if (false == products.Any())
			{
				if (true == Verbose) this.Warning("W2131-03: HTML import "+RelativePath.Quote()+" using default microdata.", _docid);
				products = this.BuildAutomaticMicroDataPublication().ToArray();
			}
			
			return products;
		}

		//=====================================================================
		private PrimaryCatalogPublication BuildPublication(ContentType contenttype)
		{
			// GenerateContent is passed as a delegate, so the document is serialized only when the
			// publication asks for its content.
			var pub = new PrimaryCatalogPublication(GenerateContent, _publid, _docid, contenttype);
			pub.SetAccessControl(_acl);

			return pub;
		}

		//=====================================================================
		private ICatalogImportPublication BuildMicroDataPublication(MicroDataElement me)
		{
			var publication = new CatalogMicroDataPublication(this.Primary, me, "__"+_microdataindex++);
			foreach (var keyword in _keywords)
			{
				publication.AddKeyword(keyword.Key, keyword.Value);
			}
			return publication;
		}
		
		//=====================================================================
		private IEnumerable<ICatalogImportPublication> BuildAutomaticMicroDataPublication()
		{
			// With no title, no automatic publication is built and only a warning is logged.
			// MicroData can then be empty.
			if (this._title != null)
			{
				var me = new MicroDataElement();
				me.ResourceIdentifier = _docid;

				// Drops the last dot-separated part and joins the rest with ToSeparatorList(".").
				// For example, "guide.install.step1" leaves "guide" and "install" as the SubTitle
				// parts. A docid without dots gets no SubTitle.
				var parts = _docid.Split(new Char[] {'.'});
				if (1 < parts.Length) me.SubTitle = parts.Reverse().Skip(1).Reverse().ToSeparatorList(".");
				yield return this.BuildMicroDataPublication(me);
			}
			else
			{
				Warning("W2131-06: document "+_docid.Quote()+" is missing a TITLE element, automatic micro-data was not built.");
			}
		}

		//=====================================================================
		void ICatalogImportLinkValidation.ValidateLinks(ICatalogImportContext context)
		{
            if (false == _validated)
			{
				var invalid = new List<XmlElement>();
				this.ForEachLink((e)=>{
					// A link counts as invalid only when it maps to a catalog key and
					// QueueLinkReference returns false. Links with no key count as valid.
					if (false == this.ValidateLink(e)) invalid.Add(e);
				});
				
				if (invalid.Any())
				{
					// Reports the original-href attribute of each invalid link, not its href.
					// Elements without that attribute are dropped by OfType<String>, and
					// duplicates are removed.
					context.ReportMissingLinks(_docid,invalid.Select(e=>e.SelectSingleNode("@original-href")?.Value).OfType<String>().Distinct());
				}
				
				_validated = true;
			}
		}

		private void ForEachLink(Action<XmlElement> action)
		{
			// The XPath union selects every a and img element anywhere in the document, in
			// document order.
			foreach (XmlElement e in _dom.SelectNodes("//html:a | //html:img",_nm))
			{
				action(e);
			}
		}

		private String ExtractLinkURI(XmlElement e)
		{
			String href;

			// For a elements, href is used, falling back to original-href when it is empty. For
			// img elements, src is used. Any other element gives no link.
			switch (e.LocalName.ToLower())
			{
				case "a":
					href = e.GetAttribute("href");
					if (String.IsNullOrEmpty(href)) href = e.GetAttribute("original-href");
					break;
				case "img":
					href = e.GetAttribute("src");
					break;
				default:
					href = null;
					break;
			}

			href = String.IsNullOrWhiteSpace(href) ? null : href;

			if (null != href)
			{
				Uri uri;
				// Absolute URIs are not catalog links and yield null. A relative one loses its
				// query and fragment, gets the publication id as a prefix, gains .html and is
				// lowercased. For example, with id P, "Setup/Intro?x=1#top" becomes
				// "p:setup/intro.html". A bare "#top" strips to empty and yields null.
				if (false == Uri.TryCreate(href, UriKind.Absolute, out uri))
				{
					href = this.ExtractPath(href);

					if (String.IsNullOrEmpty(href) == false)
					{
						href = _publid + ":" + href; if (false == href.EndsWith(".html")) href = href + ".html";
						href = href.ToLower();
					}
				}
				else
				{
					href = null;
				}
			}

			href = String.IsNullOrWhiteSpace(href) ? null : href;

			return href;
		}

		private void QueueLink(XmlElement e)
		{
			String href;
			if (null != (href = this.ExtractLinkURI(e)))
			{
				// The queueing result is ignored here. ValidateLink uses the same call's return
				// value to judge validity.
				Context.QueueLinkReference(this,href);
			}
		}

		private void ReplaceMissingLink(XmlElement e)
		{
			XmlElement v;
			String href = e.GetAttribute("href");
			String message = "E2222-06: topic reference "+href.Quote()+" was not resolved by catalog-import.";

			v = e.OwnerDocument.CreateElement("span",e.NamespaceURI);
			v.SetAttribute("class", "TopicUnresolved U2222-06");
			v.SetAttribute("missing-uri", href);
			v.SetAttribute("title", e.GetAttribute("title"));
			while (e.FirstChild != null)
			{
				v.AppendChild(e.RemoveChild(e.FirstChild));
			}

			e.ParentNode.ReplaceChild(v,e);
		}

		private bool ValidateLink(XmlElement e)
		{
			bool valid = false;
			String href;

			if (null != (href = this.ExtractLinkURI(e)))
			{
				valid = Context.QueueLinkReference(this,href);
			}
			else
			{
				valid = true;
			}

			return valid;
		}
		
		//=====================================================================
		private String ConvertToString(Object content)
		{ 
			return ContentConverter.ConvertToString(null,content);
		}

		private bool GetElementText(String xpath, out String content)
		{
			content = null;

			var element = _dom.SelectNodes(xpath, _nm).OfType<XmlElement>().FirstOrDefault();
			if (null != element)
			{
				content = element.InnerText;
			}

			// Returns false for a missing element or whitespace-only text. In the whitespace case,
			// content still holds that whitespace.
			return false == String.IsNullOrWhiteSpace(content);
		}

		//=====================================================================
		private string ExtractPath(String href)
		{
			// Removes everything from the first # or ? to the end. For example, "a?b#c" becomes
			// "a".
			return new Regex(@"\#.*|\?.*").Replace(href, (m)=>string.Empty);
		}

		private Stream GenerateContent()
		{
			var stream = new MemoryStream();
			using (var writer = System.Xml.XmlWriter.Create(stream, new XmlWriterSettings { Indent = false}))
			{
				_dom.Save(writer);
			}
			// The DOM and namespace manager are released after serialization. Content can
			// therefore be generated only once, and all DOM work must come before it.
			_dom = null; _nm = null;
			// Rewinds the stream so the consumer reads from the start of the saved document.
			stream.Position = 0;
			return stream;
		}
	}

}
