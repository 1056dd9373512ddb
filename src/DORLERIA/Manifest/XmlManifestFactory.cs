/*
 * Builds, reads and copies XML manifests as XmlManifestDocument objects that share one schema set.
 * The schema comes from an embedded resource and is compiled once, on first use. Read parses and
 * validates; a failed validation is logged, not rejected. Create makes a document holding only a
 * root element named after the kind. Clone copies a manifest's root and a filtered subset of its
 * child elements.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

using DORLERIA.Configuration;
using DORLERIA.Manifest;

using Common;
using Common.Xml;

namespace DORLERIA.Manifest
{
	public class XmlManifestFactory 
	{
		public const string NamespaceURI = "quasadex:schema:manifest";

		/// <summary>
		/// Lazy builds the schema set on first access to ManifestSchema; its default thread-safe
		/// mode runs ValidateSchemaSet at most once.
		/// </summary>
		private static readonly Lazy<XmlSchemaSet> _schemaset
			= new Lazy<XmlSchemaSet>(ValidateSchemaSet);

		public static XmlSchemaSet ManifestSchema => _schemaset.Value;

		/// <summary>
		/// Logs only when condition is true; the header pads this object's text left-aligned to 30
		/// characters.
		/// </summary>
		protected void Trace(bool condition, string message, params object[] data)
		{
			if (condition) Log.CreateDebug()
						.WithHeader("[{0,-30}] {1}", this, message)
						.WithData(data)
						.Submit();
		}

		private static XmlSchemaSet ValidateSchemaSet()
        {
			XmlSchemaSet schset = new XmlSchemaSet();
			var assy = typeof(DORLERIAConfiguration).Assembly;

			using var schstream = assy.GetResourceStream("ManifestSchema.xsd");
			// A null target namespace makes the set take the namespace declared inside the xsd.
			using (var schreader = XmlReader.Create(schstream)) schset.Add(null, schreader);

			schset.Compile();
            return schset;
        }

		public static IPublicationManifestTemplate Read(Stream source)
        {
			using var rdr = XmlReader.Create(source);
			return Read(rdr);
		}

		public static IPublicationManifestTemplate Read(XmlReader reader)
        {
			XmlManifestDocument doc = new XmlManifestDocument(ManifestSchema);

			doc.Load(reader);
			// When validation returns false, a warning with the error and a dump of the document
			// is logged, but the document is still returned.
			if (!doc.ValidateSchema(nothrow: false))
				Log.CreateWarning()
					.WithHeader("W4436-05: XML manifest validation found issues:")
					.WithExceptionData(doc.Error)
					.WithData(doc.ToDebugString())
					.WithStackTrace()
					.Submit();
			return doc;
        }

		public static IPublicationManifestTemplate Create(string manifestkind)
        {
			XmlManifestDocument doc = new XmlManifestDocument(ManifestSchema);

			// The root element's local name is the kind text, in the manifest namespace.
			doc.AppendChild(doc.CreateElement(manifestkind, NamespaceURI));
			return doc;
        }

		public static IPublicationManifestTemplate Create(ManifestKind kind)
        {
			// The element name comes from Enum.ToString, so an alias value such as Shared yields
			// whichever name .NET picks for its number.
			return Create(kind.ToString());
		}

		public static IPublicationManifestTemplate Clone(IPublicationManifest argument, Func<string, bool> propertyfilter = null)
		{
			// Throws InvalidCastException if the manifest is not an XmlManifestDocument.
			var src = (XmlManifestDocument)argument;

			// With no filter, every child element is kept.
			propertyfilter ??= (string s) => true;

			XmlManifestDocument doc = new XmlManifestDocument(ManifestSchema);

			var root = src.DocumentElement;
			// A shallow import of an element copies its attributes but none of its children.
			var rootdst = (XmlElement) doc.ImportNode(root, deep: false);
			
			doc.AppendChild(rootdst);			
			
			// Only element children are offered to the filter, by local name without prefix; text
			// and comments directly under the root are not copied.
			foreach (var child in root.ChildNodes.OfType<XmlElement>())
			{
				if (propertyfilter(child.LocalName))
				{
					rootdst.AppendChild(doc.ImportNode(child, deep: true));
				}
			}
			return doc;
		}
	}
}
