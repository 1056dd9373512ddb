/*
 * Serializes change-sets and lock lists into WebDAV XML for one request target. Each public
 * conversion builds its XML in a private StringBuilder obtained through CreateWriter, and Commit
 * then writes that text to the output stream and closes the stream, so every call consumes its
 * stream. The format is fixed lazily on first use and defaults to DAVDefaultFormat when WithFormat
 * was not called; only the default and PROPFIND formats produce output. Hrefs are derived from the
 * target's Path through BaseURI, and the change tree is walked recursively to emit one response
 * per entry.
 */
using DORLERIA.Collections;
using System.IO;
using System.Xml;
using Communication.Server.DAV;
using DORLERIA.Changes;
using DORLERIA.Serialization;
using System.Xml.Xsl;
using System.Linq;
using System;
using System.Text;
using System.Collections.Generic;
using DORLERIA.Extensions;
using Common;
using Communication.Server.DAV.Factory;
using Communication.Interfaces;
using Communication.Interfaces.DAV;

namespace DORLERIA.Web.DAV.Converters
{
    /// <summary>
    /// Turns change-sets into HTML or Data.
    /// </summary>
    class AONDAVChangeSetConverter
    {
        private readonly DAVPropRequest _args;
        /// <summary>
        /// Set by WithFormat; it takes effect only if set before Format is first read, because
        /// _format caches its result.
        /// </summary>
        private DAVContentFormat _formatrequested;
        private readonly Lazy<DAVContentFormat> _format;
        private readonly Lazy<string> _baseuri;
        /// <summary>
        /// Compiled stylesheet shared by all instances and loaded from the embedded resource on the
        /// first access to Transform.
        /// </summary>
        private static readonly Lazy<XslCompiledTransform> _transform;
        /// <summary>
        /// Buffer for the current output. CreateWriter and the directory-listing conversion replace
        /// it, and Commit writes whatever it holds.
        /// </summary>
        private StringBuilder _text;

        /// <summary>
        /// The base URI for the WebDAV document.
        /// </summary>
        public string BaseURI
            => _baseuri.Value;

        /// <summary>
        /// The DORLERIA DAV object, i.e. the context of the request.
        /// </summary>
        public AONDAVObject Argument { get; }

        /// <summary>
        /// Determines the conversion format.
        /// </summary>
        public DAVContentFormat Format
            => _format.Value;

        protected XslCompiledTransform Transform
            => _transform.Value;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="a">The request context.</param>
        /// <param name="args">The request arguments.</param>
        public AONDAVChangeSetConverter(AONDAVObject a, DAVPropRequest args = null)
        {
            Argument = a;
            _args = args;
            _baseuri = new Lazy<string>(ValidateBaseURI);
            _format = new Lazy<DAVContentFormat>(ValidateFormat);
        }

        static AONDAVChangeSetConverter()
        {
            _transform = new Lazy<XslCompiledTransform>(GetDirectoryListingTransform);
        }

        /// <summary>
        /// When enabled, Commit also traces the complete XML text.
        /// </summary>
        protected bool ShowOutput
            => ClassTrace.IsTraceEnabled(typeof(Communication.Diagnostics.DAVPropertyTraceFlag));

        public override string ToString()
            => GetType().Name;

        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition) Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition) Log.CreateWarning().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        /// <summary>
        /// Fluent setter. It must be called before Format is read, for example before Convert, or
        /// the default format stays in place.
        /// </summary>
        public AONDAVChangeSetConverter WithFormat(DAVContentFormat format)
        {
            _formatrequested = format;

            return this;
        }

        private DAVContentFormat ValidateFormat()
        {
            if (_formatrequested == null) _formatrequested = new DAVDefaultFormat(); 

            return _formatrequested;
        }

        /// <summary>
        /// An empty Path yields "/"; otherwise the joined path is wrapped in a leading and a
        /// trailing slash.
        /// </summary>
        private string ValidateBaseURI() =>
            Argument.Path.Length > 0 ? $"/{Argument.Path.ToPath()}/" : "/";

        /// <summary>
        /// Dispatches on the runtime type of Format. The directory-listing format is rejected here,
        /// and any type not listed raises NotSupportedException naming that type.
        /// </summary>
        public void Convert(ChangeSet cs, Stream output)
        {
            switch (Format)
            {
                case DAVDirectoryListingFormat _:

#pragma warning disable CS0612 // Type or member is obsolete
                    throw new InvalidOperationException();

                case DAVDefaultFormat _:
                case DAVPropFindFormat _:

                    ConvertToDAVXML(cs, output);
                    break;
#pragma warning restore CS0612 // Type or member is obsolete

                default: throw new NotSupportedException($"E4322-04: AONDAV format [{Format.GetType().Name}] was not supported.");
            }
        }

        /// <summary>
        /// Writes one lockdiscovery element with an activelock per handle. Depth and timeout are
        /// fixed at infinity and 3600 seconds for every handle.
        /// </summary>
        public void ConvertLocks(Stream output, IEnumerable<ILockHandle> lockhandles)
        {
            using (var writer = CreateWriter(output))
            {
                writer.WriteStartElement("lockdiscovery");

                foreach(var lockhandle in lockhandles)
                {
                    writer.WriteStartElement("activelock");

                    WriteLockElement(writer, "locktype", "write");
                    WriteLockURI(writer, "owner", lockhandle.Owner);
                    WriteLockURI(writer, "locktoken", lockhandle.Token);
                    writer.WriteElementString("depth", "infinity");
                    writer.WriteElementString("timeout", "Second-3600");
                    WriteLockElement(writer, "lockscope", lockhandle.IsExclusive ? "exclusive" : "shared");

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            Commit(output);
        }
        

        /// <summary>
        /// Builds the same structure from lock tokens. The owner text is written raw, so it must
        /// already be well-formed XML, and no locktype or lockscope elements are written.
        /// </summary>
        public void ConvertLocks(Stream output, IEnumerable<DAVLockToken> tokens)
        {
            using (var writer = CreateWriter(output))
            {
                writer.WriteStartElement("lockdiscovery");

                foreach (var lockhandle in tokens)
                {
                    var ls = lockhandle.Spec;

                    writer.WriteStartElement("activelock");

                    writer.WriteStartElement("owner");
                    writer.WriteRaw(ls.Owner);
                    writer.WriteEndElement();
                    writer.WriteElementString("depth", "infinity");
                    writer.WriteElementString("timeout", "Second-3600");
                    writer.WriteStartElement("locktoken");
                    writer.WriteElementString("href", lockhandle.Key);
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            Commit(output);
        }

        /// <summary>
        /// Builds a breadcrumb document of segment elements, with the root labelled $ and one
        /// segment per path element. It passes this document and BaseURI to the listing stylesheet,
        /// then transforms the serialized change-set into _text.
        /// </summary>
        private void ConvertToDirectoryListing(ChangeSet cs, Stream output)
        {
            // ----------------------------------------------------------------
            // Create segments XML, then transform using template
            // ----------------------------------------------------------------

            _text = new StringBuilder();

            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("header", "dorleria:4322")) as XmlElement;
            var xe = doc.CreateElement("segment", "dorleria:4322");

            xe.SetAttribute("href", "/");
            xe.InnerText = "$";

            root.AppendChild(xe);

            // ptr runs from 1 to Path.Length, so segment ptr links to the first ptr path elements;
            // with two elements this gives a root segment plus segments for the one-element and
            // two-element prefixes.
            for(int ptr = 1; ptr <= Argument.Path.Length; ptr++)
            {
                xe = doc.CreateElement("segment", "dorleria:4322");
                xe.SetAttribute("href", "/" + Argument.Path.Take(ptr).ToPath());
                xe.InnerText = Argument.Path[ptr- 1];

                root.AppendChild(xe);
            }

            var args = new XsltArgumentList();

            args.AddParam("BaseURI", "", BaseURI);
            args.AddParam("Segments", "", doc.DocumentElement);

            using (var cstream = ChangeSetToStream(cs))
            using (var reader = XmlReader.Create(cstream))
            using (var writer = XmlWriter.Create(_text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                var xt = GetDirectoryListingTransform(); 

                xt.Transform(reader, args, writer);
            }

            Commit(output);
        }

        /// <summary>
        /// Reads the embedded XSLT resource and compiles it; both the static lazy field and the
        /// listing conversion call this.
        /// </summary>
        private static XslCompiledTransform GetDirectoryListingTransform()
        {
            const string name = "AONDAVDirectoryListing.xslt";
            var transform = new XslCompiledTransform();

            using (var xsl = typeof(AONDAVChangeSetConverter).Assembly.GetResourceStream(name))
            using (var reader = XmlReader.Create(xsl))
            {
                transform.Load(reader);
            }

            return transform;
        }

        /// <summary>
        /// The root is a DAV: multistatus element. An existing target lists itself and its
        /// descendants, while a missing target gets a single response holding the base href, the
        /// supported locks and a 404 status.
        /// </summary>
        private void ConvertToDAVXML(ChangeSet cs, Stream output)
        {
            using (var writer = CreateWriter(output))
            {
                writer.WriteStartElement("multistatus", "DAV:");

                if (Argument.IsExisting)
                {
                    WriteElementsRecurse(writer, cs, 0, new string[0]);
                }
                else
                {
                    writer.WriteStartElement("response");
                    writer.WriteElementString("href", BaseURI);
                    EmitSupportedLock(writer);
                    EmitStatus(writer, false);
                    writer.WriteEndElement();
                }
            }

            Commit(output);
        }

        protected DAVXmlWriter CreateWriter(Stream output)
        {
            // Resetting the buffer makes each conversion start from empty text.
            _text = new StringBuilder();
            var xtw = XmlWriter.Create(_text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true });

            return new DAVXmlWriter(xtw);
        }

        /// <summary>
        /// Runs after the writer's using block, because disposing the XmlWriter flushes the
        /// buffered XML into _text. Disposing the StreamWriter here also closes output.
        /// </summary>
        protected void Commit(Stream output)
        {
            if (ShowOutput)
            {
                Trace(true, "M4322-03: DAV DORLERIA converter output:", _text);
            }

            using (var string2stream = new StreamWriter(output))
            {
                string2stream.Write(_text);
            }
        }

        /// <summary>
        /// At depth 0, the elements of the change-set itself are emitted with the base href and a
        /// supportedlock entry. At deeper levels, entries that are not user-visible or whose names
        /// start with $ are skipped, and each remaining entry's name extends the prefix that is
        /// combined with BaseURI. Every entry that is not a file recurses into its own elements.
        /// </summary>
        private void WriteElementsRecurse(DAVXmlWriter writer, IChangeContainer c, int depth, IEnumerable<string> prefix)
        {
            IStreamContent sc;

            foreach (var e in c.Elements)
            {
                if (depth > 0)
                {
                    if (!e.Kind.IsUserVisible()) continue;
                    if (e.Name.StartsWith("$")) continue;
                }

			    // Anything that is not a file is reported as a collection and walked.
			    var cc = e.Kind != Template.File;

                writer.WriteStartElement("response");

                var baseuri = BaseURI;
                var eprefix = prefix;

                // Top-level entries keep an empty prefix, so their href is BaseURI itself.
                if (depth == 0)
                {
                    eprefix = new string[0];
                }
                else
                {
                    eprefix = prefix.Concat(new[] { e.Name }).ToArray();
                    baseuri = PathBuilder.CombineURL(baseuri, eprefix.ToPath());
                }

                writer.WriteElementString("href", baseuri);

                writer.WriteStartElement("propstat");
				writer.WriteStartElement("prop");

				EmitResourceType(writer, cc);
				EmitCreationDate(writer, e.R.Incarnation);
				EmitLastModified(writer, e.R.ChangeTime);

				if (depth == 0) 
                {
                    EmitSupportedLock(writer);
                }

                // A content length is written only for files whose content is stream content with
                // a known size.
                if (e.Kind == Template.File && (sc = e.Content as IStreamContent) != null)
                {
                    if (sc.FileSize.HasValue)
                    {
                        EmitContentLength(writer, sc.FileSize.Value);
                    }
                }

				// Closes prop, so the status that follows belongs to propstat; propstat and then
				// response are closed after it.
				writer.WriteEndElement();

                EmitStatus(writer, true);

                writer.WriteEndElement();

                writer.WriteEndElement();

                // Recursion happens after the response is closed, so child responses are siblings
                // under multistatus rather than nested inside it.
                if (cc) WriteElementsRecurse(writer, e, 1+depth, eprefix);
            }
        }

        /// <summary>
        /// A missing time, or any year before 1974, is replaced with the current UTC time; for
        /// example, DateTime.MinValue yields the current time.
        /// </summary>
        private static void EmitCreationDate(XmlWriter writer, DateTime? ta)
        {
            var ts = ta ?? DateTime.UtcNow;

            if (ts.Year < 1974) ts = DateTime.UtcNow;

            // The Z is copied literally, and the value is formatted as it stands.
            writer.WriteElementString("creationdate", ts.ToString("yyyy-MM-ddTHH:mm:ssZ"));
        }

        private void EmitLastModified(XmlWriter writer, DateTime? ta)
        {
            var ts = ta ?? DateTime.UtcNow;

            // The "r" pattern gives the RFC 1123 form that ends in GMT.
            writer.WriteElementString("getlastmodified", ts.ToString("r"));
        }

        private void EmitContentLength(XmlWriter writer, long l)
        {
			writer.WriteElementString("getcontentlength", l.ToString());
        }

        private static void EmitResourceType(XmlWriter writer, bool iscollection)
        {
			writer.WriteStartElement("resourcetype");

			if (iscollection)
			{
				writer.WriteStartElement("collection");
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

        /// <summary>
        /// A true existing flag yields 200 OK; otherwise the status is 404 Not Found.
        /// </summary>
        private void EmitStatus(XmlWriter writer, bool existing)
        {
            var msg = existing ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found";

            writer.WriteElementString("status", msg);
        }

        /// <summary>
        /// Advertises a single lock entry with exclusive scope and write type.
        /// </summary>
        private void EmitSupportedLock(XmlWriter writer)
        {
            writer.WriteStartElement("supportedlock");
            writer.WriteStartElement("lockentry");
            writer.WriteStartElement("lockscope");
            writer.WriteStartElement("exclusive");
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteStartElement("locktype");
            writer.WriteStartElement("write");
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private void WriteLockURI(XmlWriter writer, string container, string uri)
        {
            writer.WriteStartElement(container);
            writer.WriteElementString("href", uri);
            writer.WriteEndElement();
        }

        private void WriteLockElement(XmlWriter writer, string container, string valuetag)
        {
            writer.WriteStartElement(container);
            writer.WriteStartElement(valuetag);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns the serialized change-set in a new MemoryStream, which the caller owns and
        /// disposes.
        /// </summary>
        private Stream ChangeSetToStream(ChangeSet cs)
        {
            var output = new MemoryStream();
            var writer = new XmlChangeSetSerializer();

            writer.Write(cs, output);

            return output;
        }
    }
}
