/*
 * Renders a ChangeSet as a directory listing by serializing it to XML and running an XSLT over it.
 * Convert passes the stylesheet three parameters: a base URI, a header of breadcrumb segments and
 * the resources path. It then picks a stylesheet: normally an embedded one that is compiled once
 * and shared, or, when the project-directory flag is on, a file that is reread on every call. The
 * result is written to the caller's stream, indented and without an XML declaration.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;

using DORLERIA;
using DORLERIA.Streams;
using DORLERIA.Web.DAV.Abstract;
using DORLERIA.Changes;
using DORLERIA.Repositories;
using DORLERIA.Diagnostics;
using DORLERIA.Configuration;
using DORLERIA.Serialization;

using Common;


namespace DORLERIA.Web.DAV.Converters {
	internal class AONDAVDirectoryListingConverter
	: AONDAVBase {

		public static XslCompiledTransform
		Transform {
			get => _transform.Value ;
		}

		public
		AONDAVDirectoryListingConverter() {
		}

		/// <summary>
		/// When true, the stylesheet is compiled again from the source tree on each call, so edits
		/// to it show up without a rebuild.
		/// </summary>
		protected
		bool UseProject {
			get => ClassTrace.IsTraceEnabled(typeof(DORLERIAHostProjectDirectoryEnableFlag)) ;
		}

		public
		void Convert(string[] path, ChangeSet cs, Stream destination) {

			string		baseuri ;
			XmlDocument	seghead ;

			// BaseURI always begins and ends with "/"; an empty path gives just "/".
			XsltArgumentList args = new XsltArgumentList() ;

			// create transform arguments BaseURI and Segments, Resources
			baseuri = path.Length==0? "/": ("/"+(Common.StringExtensions.ToPath(path)+ "/")) ;
			seghead = PopulateHeader(path) ;

			args.AddParam("BaseURI",	"", baseuri) ;
			// Segments is passed as a node, not a string, so the stylesheet can walk its segment
			// children.
			args.AddParam("Segments",	"", seghead.DocumentElement) ;
			args.AddParam("Resources",	"", DORLERIAConfiguration.BasicUIVirtualPath) ;

			// set up the transform
			XslCompiledTransform transform = UseProject? GetDirectoryListingTransformFromProject(): Transform ;

			// Disposing the writer flushes it but leaves destination open, because CloseOutput
			// keeps its default of false; the caller still owns that stream.
			using (Stream sourceStream = ChangeSetToStream(cs))
			using (XmlReader reader = XmlReader.Create(sourceStream)) {
				using (XmlWriter writer = XmlWriter.Create (
					destination,
					new XmlWriterSettings {
						Indent = true,
						OmitXmlDeclaration=true,
					}
				)
				){
					transform.Transform(reader, args, writer);
				}
			}
		}

		/// <summary>
		/// Compiled on first access to Transform and then shared by every instance; the default
		/// Lazy mode runs the factory only once, even under concurrent access.
		/// </summary>
		static readonly Lazy<XslCompiledTransform>	_transform = new Lazy<XslCompiledTransform>(GetDirectoryListingTransform) ;
		private const string				XsltFileName = "AONDAVDirectoryListing.xslt" ;
		/// <summary>
		/// The header and segment elements use this namespace, and the stylesheet must match it to
		/// find them.
		/// </summary>
		private const string				DORLERIA_NS = "dorleria:4322" ;

		/// <summary>
		/// Builds the breadcrumb header: a root segment shown as "$" with href "/", then one
		/// segment per path element whose href is the path up to and including that element.
		/// </summary>
		private	XmlDocument
		PopulateHeader(string[] path) {

			XmlDocument		result = new XmlDocument() ;
			XmlElement		work ;
			XmlElement		segment ;
			string			href ;

			result.AppendChild(work=result.CreateElement("header", DORLERIA_NS)) ;

			segment = result.CreateElement("segment", DORLERIA_NS) ;
			segment.SetAttribute("href", "/") ;
			segment.InnerText = "$" ;
			work.AppendChild(segment) ;

			// i runs from 1 to Length so that Take(i) includes element i-1; for path {"a","b"} the
			// loop adds "a" (href from {"a"}) and "b" (href from {"a","b"}), and an empty path
			// adds nothing.
			for (int i=1; i<=path.Length; ++i) {

				segment = result.CreateElement("segment", DORLERIA_NS) ;
				href = "/"+ Common.StringExtensions.ToPath(path.Take(i)) ;
				segment.SetAttribute("href", href) ;
				segment.InnerText = path[i-1] ;
				work.AppendChild(segment) ;
			}

			return result ;
		}

		/// <summary>
		/// The path is relative, so it resolves only when the process's current directory holds the
		/// Source tree; nothing is cached.
		/// </summary>
		private
		XslCompiledTransform GetDirectoryListingTransformFromProject() {
			string		fname ;
			XslCompiledTransform return_val = new XslCompiledTransform() ;
			fname = XsltFileProjectPath ;
			using (XmlReader reader=XmlReader.Create(fname)) {
				Common.Log.CreateWarning().WithHeader("[" + "AONDAVChangeSetConverter4329".PadRight(30) + $"] M4322-07: loading XSLT {fname.Quote()}...").Submit() ;
				return_val.Load(reader) ;
			}
			return return_val ;
		}

		/// <summary>
		/// Reads the stylesheet embedded in the assembly that holds AONDAVChangeSetConverter; this
		/// runs once, through _transform.
		/// </summary>
		private
		static XslCompiledTransform GetDirectoryListingTransform() {
			XmlReader				reader ;
			XslCompiledTransform	return_val = new XslCompiledTransform() ;

			System.Reflection.Assembly
				assembly = typeof(AONDAVChangeSetConverter).Assembly ;

			using (Stream input_stream=assembly.GetResourceStream(XsltFileName))
			using (reader=XmlReader.Create(input_stream)) {
				return_val.Load(reader) ;
				return return_val ;
			}
		}

		/// <summary>
		/// Rewound to 0 so the XmlReader starts at the beginning; Convert disposes the stream.
		/// </summary>
		private	Stream
		ChangeSetToStream(ChangeSet cs) {

			Stream	result = new MemoryStream() ;
			new XmlChangeSetSerializer().Write(cs, result) ;
			result.Position = 0 ;
			return result ;
		}

		private const	string		XsltFileProjectPath = "Source/DORLERIA/Web/DAV/Resources/AONDAVDirectoryListing.xslt" ;
	}


}// namespace DORLERIA.Web.DAV.Converters {
