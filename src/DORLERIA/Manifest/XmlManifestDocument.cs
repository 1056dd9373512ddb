/*
 * Wraps a loaded XML manifest so its child elements can be read as typed values and edited in
 * place. Each typed property is served from a Lazy field whose factory runs an XPath query,
 * prefixed "m:", against the root element. That prefix is bound on first use to the root's own
 * namespace, so a document must be loaded before any property is read. Mutating methods change the
 * DOM and then replace the affected Lazy fields through the Invalidate methods, so the next read
 * parses the edited XML again. Schema validation is separate: ValidateSchema gathers every
 * reported problem into a list that Error and ValidateErrors expose.
 */
using DORLERIA.Exceptions;
using DORLERIA.Validation;
using Common;
using Common.Collections;
using Common.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;

namespace DORLERIA.Manifest
{
    using DORLERIA.Publications;
    using DORLERIA.Publications.Data;
    using DORLERIA.Validation;
    using Common;
    using Common.Collections;
    using Common.Xml;
    using System.Diagnostics;

    /// <summary>
    /// Implementation of an XML-based DORLERIA publication manifest.
    /// </summary>
    internal class XmlManifestDocument : XmlDocument, IPublicationManifest, IPublicationManifestTemplate
    {
        #region Cached values

        /// <summary>
        /// Filled by ReportValidationEvent during ValidateSchema. Invalidate replaces it with an
        /// empty list, so any edit that triggers a full invalidation also discards earlier
        /// validation results.
        /// </summary>
        private List<Exception> _validationerrors;
        /// <summary>
        /// Each Lazy below is created by Invalidate or one of its narrower siblings, and its
        /// factory runs at most once per instance. Replacing the instance is the only way a cached
        /// value is refreshed after the DOM changes.
        /// </summary>
        private Lazy<TransformationRules> _transformations;
        private Lazy<SharingParticipant []> _participants;
        private Lazy<PublicationReference []> _references;
        private Lazy<PublicationResult []> _publications;
        private Lazy<ManifestKeywordList> _keywords;
        private Lazy<DateTime> _publicationdate;
        private Lazy<PublisherInfo> _publisherinfo;
        private Lazy<ManifestKind> _collectiontemplate;
        private Lazy<ServiceDescriptor []> _services;
        private Lazy<PublicationACL> _accesscontrol;
        private Lazy<string> _publicationidentifier;
        /// <summary>
        /// Namespace manager built on the document's NameTable. Every XPath query in this class
        /// passes through it.
        /// </summary>
        private Lazy<XmlNamespaceManager> _nm;
        private Lazy<OrderedSet<string>> _repositories;
        private Lazy<OrderedSet<string>> _publishers;
        private Lazy<string> _collectionuri;
        private Lazy<string> _maincontenturi;
        private Lazy<string> _description;
        private Lazy<string> _displayname;
        private Lazy<string> _commonname;
        /// <summary>
        /// Byte arrays derived from the Keywords element: Anchor children decoded from Base32 and
        /// keyword text hashed, as done in ExtractAnchors.
        /// </summary>
        private Lazy<byte [] []> _anchors;
        private Lazy<string> _author;
        private Lazy<XmlSchema> _schema;

        #endregion
        #region Properties

        public PublicationACL AccessControl => this._accesscontrol.Value;
        public IEnumerable<byte []> Anchors => this._anchors.Value;
        public string Author => this._author.Value;
        public string CollectionURI => this._collectionuri.Value;
        public ManifestKind CollectionTemplate => this._collectiontemplate.Value;
        public string CommonName => this._commonname.Value;
        public string Description => this._description.Value;
        public string DisplayName => this._displayname.Value;
        /// <summary>
        /// Builds a new ApplicationException on each read, joining every collected message with
        /// newlines. It returns null when the last validation, or the latest Invalidate, left the
        /// list empty.
        /// </summary>
        public Exception Error => this._validationerrors.Any()
            ? new ApplicationException("E4424-04: manifest validation failed:\n"
                + this._validationerrors.Select(e => e.Message).ToSeparatorList("\n"))
            : null;
        /// <summary>
        /// Projects the cached keywords to their text. The projection is recomputed on each
        /// enumeration.
        /// </summary>
        public IEnumerable<string> KeywordTexts => this.Keywords.Select(s => s.Text);
        public IEnumerable<ManifestKeyword> Keywords => this._keywords.Value;
        /// <summary>
        /// Used only to pick the schema out of the schema set. XPath queries use the root element's
        /// namespace instead.
        /// </summary>
        public static string ManifestNamespaceURI => "quasadex:schema:manifest";
        public string MainContentURI => this._maincontenturi.Value;
        /// <summary>
        /// Local name of the root element; for example, a root named UserManifest gives
        /// "UserManifest".
        /// </summary>
        public string ManifestKindText => this.DocumentElement.LocalName;
        private XmlNamespaceManager NM => this._nm.Value;
        public IEnumerable<SharingParticipant> Participants => this._participants.Value;
        public string PublicationIdentifier => this._publicationidentifier.Value;
        public DateTime PublicationDate => this._publicationdate.Value;
        public IEnumerable<PublicationResult> Publications => this._publications.Value;
        public PublisherInfo PublisherInfo => this._publisherinfo.Value;
        public IEnumerable<string> Publishers => this._publishers.Value;
        public IEnumerable<PublicationReference> References => this._references.Value;
        public IEnumerable<string> Repositories => this._repositories.Value;
        public IEnumerable<ServiceDescriptor> Services => this._services.Value;
        public XmlSchema Schema => this._schema.Value;
        /// <summary>
        /// Not cached: the root's local name is parsed on every read. When that name is not a
        /// ManifestKind member, TryParse leaves result at the enum's default value.
        /// </summary>
        public ManifestKind Template
        {
            get
            {
                Enum.TryParse<ManifestKind>(this.ManifestKindText, out ManifestKind result);
                return (result);
            }
        }
        public TransformationRules Transformations => this._transformations.Value;
        /// <summary>
        /// Returns the list itself, not a copy. ValidateSchema clears and refills that same list,
        /// while Invalidate swaps in a new list that earlier callers do not see.
        /// </summary>
        public IEnumerable<Exception> ValidateErrors => this._validationerrors;

        #endregion
        #region Construtors and init methods

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlManifestDocument"/> class.
        /// </summary>
        /// <param name="schemaset">Set of schemas to be used (mandatory).</param>
        public XmlManifestDocument(XmlSchemaSet schemaset)
        {
            // Initialize the underline XML document
            this.Schemas = schemaset;
            // Only creates the Lazy factories and reads nothing yet, which is why the instance can
            // be constructed before any XML is loaded.
            this.Invalidate();
        }
        #endregion
        #region Debugging

        /// <summary>
        /// Gates the validation warnings in ReportValidationEvent and ValidateSchema on whether
        /// tracing is enabled for this class.
        /// </summary>
        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(XmlManifestDocument));

        /// <summary>
        /// Get the contents of the manifest document as it would be serialized.
        /// This method is intended for human-reading application internals.
        /// </summary>
        /// <returns>Serialized manifest document.</returns>
        public string ToDebugString()
        {
            // Save writes through an XmlWriter whose settings leave CloseOutput at its default of
            // false, so the memory stream is still open for the reader after Save returns.
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamReader sr = new StreamReader(ms))
                {
                    Save(ms);
                    // Rewinds so the reader starts at the first byte Save wrote.
                    ms.Position = 0;
                    return sr.ReadToEnd();
                }
            }
        }
        #endregion
        #region Common error checking subroutines

        /// <summary>
        /// Check if a certain condition is true.
        /// </summary>
        /// <param name="condition">Condition.</param>
        /// <param name="message">Error message, if any.</param>
        protected void Check(bool condition, string message = null)
        {
            // Throws ApplicationException with the given message, or with a generic one when
            // message is null. GetParticipant uses it for the username check.
            if (!condition)
                throw new ApplicationException(message ?? "M4515-04: manifest document check.");
        }

        /// <summary>
        /// Emit warning if a condition is true.
        /// </summary>
        /// <param name="condition">Condition under check.</param>
        /// <param name="message">Warning message to emit if condition is true.</param>
        /// <param name="data">Additional warning data, if any.</param>
        protected void Warning(bool condition, string message, params object [] data)
        {
            // Logs only when condition holds, so callers decide inline by passing a flag such as
            // Verbose or a literal true.
            if (condition)
            {
                Log.CreateWarning()
                    .WithHeader(message)
                    .WithStackTrace()
                    .WithData(data)
                    .Submit();
            }
        }
        #endregion
        #region Initialization subroutines

        /// <summary>
        /// Invalidate cached values and register those needed.
        /// </summary>
        private void Invalidate()
        {
            // Invalidate schema
            this._schema = new Lazy<XmlSchema>(this.ValidateXmlSchema);
            // Create validation errors block
            this._validationerrors = new List<Exception>();
            // The order of assignments in Invalidate does not matter. Each factory runs only on
            // the first read of its property, and by then every field, _nm included, has already
            // been replaced.
            this._displayname = new Lazy<string>(() => this.ReadString("m:DisplayName"));
            this._collectionuri = new Lazy<string>(() => this.ReadString("m:CollectionURI"));
            this._maincontenturi = new Lazy<string>(() => this.ReadString("m:MainContentURI"));
            this._transformations = new Lazy<TransformationRules>(() => this.ReadTransformations("m:Transformations"));
            this.InvalidatePublications();
            this.InvalidateServices();
            this.InvalidateParticipants();
            this._description = new Lazy<string>(() => this.ReadString("m:Description"));
            this._commonname = new Lazy<string>(() => this.ReadString("m:CommonName"));
            // Configure namespace manager for plain XPATH
            this._nm = new Lazy<XmlNamespaceManager>(this.ValidateNamespaceManager);
            this._author = new Lazy<string>(() => this.ReadString("m:Author"));
            // Which element supplies the identifier depends on the root element's kind, resolved
            // in ValidatePublicationIdentifier.
            this._publicationidentifier = new Lazy<string>(this.ValidatePublicationIdentifier);
            this._collectiontemplate = new Lazy<ManifestKind>(() => this.ReadManifestKind("m:CollectionTemplate"));
            // A missing PublicationDate yields default(DateTime), that is DateTime.MinValue,
            // rather than an error. Malformed text still throws when the property is read.
            this._publicationdate = new Lazy<DateTime>(() => this.ReadDateTime("m:PublicationDate", optional: true));
            this.InvalidatePublisherInfo();
            // Invalidate complex values
            this.InvalidateRepositories();
            this.InvalidatePublishers();
            this.InvalidateAccessControl();
            this.InvalidateReferences();
            this.InvalidateKeywords();
        }

        private void InvalidateReferences()
        {
            // ToArray forces the deferred ReadReferences iterator once, so repeated reads of
            // References reuse one array instead of querying the DOM again.
            this._references = new Lazy<PublicationReference []>(() => 
            this.ReadReferences("m:References/m:Reference").ToArray());
        }

        private void InvalidateAccessControl()
        {
            this._accesscontrol = new Lazy<PublicationACL>(() => this.ReadAccessControl("m:AccessControl"));
        }

        private void InvalidateRepositories()
        {
            // Repositories and Publishers share ReadRepositories. They differ only in the parent
            // element; both read its Repository children.
            this._repositories = new Lazy<OrderedSet<string>>(() => this.ReadRepositories("m:Repositories"));
        }
        private void InvalidatePublishers()
        {
            this._publishers = new Lazy<OrderedSet<string>>(() => this.ReadRepositories("m:Publishers"));
        }
        private void InvalidateKeywords()
        {
            // Anchors are derived partly from keyword Text elements, so resetting keywords must
            // also reset anchors or the anchor cache would describe stale text.
            this._keywords = new Lazy<ManifestKeywordList>(this.ValidateKeywords);
            // Keywords also count as anchors.
            this.InvalidateAnchors();
        }
        private void InvalidateAnchors()
        {
            // The query runs inside ToArray on the first read of Anchors. An unsupported child
            // element under Keywords makes that read throw ArgumentException from ExtractAnchors.
            this._anchors = new Lazy<byte [] []>(() => this.ValidateAnchors().ToArray());
        }
        private void InvalidateParticipants()
        {
            this._participants = new Lazy<SharingParticipant []>(() =>
                this.ReadParticipants("m:Participants")
                .ToArray());
        }
        private void InvalidatePublications()
        {
            this._publications = new Lazy<PublicationResult []>(() => this.ReadPublications("m:Publications/m:Publication")
                .ToArray());
        }
        private void InvalidateServices()
        {
            this._services = new Lazy<ServiceDescriptor []>(() => this.ReadServiceDescriptors("m:Services/m:Service")
                .ToArray());
        }
        private void InvalidatePublisherInfo()
        {
            this._publisherinfo = new Lazy<PublisherInfo>(() => ReadPublisherInfo("m:PublisherInfo"));
        }

        /// <summary>
        /// Return schema for manifest.
        /// </summary>
        /// <returns></returns>
        private XmlSchema ValidateXmlSchema()
        {
            // Returns the first schema registered for ManifestNamespaceURI in the set passed to
            // the constructor, or null when the set has none for that namespace.
            var rsc = this.Schemas.Schemas(ManifestNamespaceURI)
                .OfType<XmlSchema>();
            XmlSchema result;
            result = rsc.FirstOrDefault();
            return (result);
        }
        private XmlNamespaceManager ValidateNamespaceManager()
        {
            XmlNamespaceManager result = new XmlNamespaceManager(this.NameTable);
            // Binds "m" to whatever namespace the loaded root uses, so queries find only children
            // in the root's namespace. That is why every element created in this class uses
            // DocumentElement.NamespaceURI. With no root loaded, this line fails on the null
            // DocumentElement.
            result.AddNamespace("m", this.DocumentElement.NamespaceURI);
            return (result);
        }

        private ManifestKeywordList ValidateKeywords()
        {
            ManifestKeywordList result = new ManifestKeywordList();
            // Only Text elements directly under a Keywords element directly under the root become
            // keywords. Anchor elements in the same container are not keywords.
            result.AddRange(
                from e in this.DocumentElement.SelectNodes("m:Keywords/m:Text", this.NM).OfType<XmlElement>()
                select ExtractManifestKeyword(e)
                );
            return (result);
        }


        public static ManifestKeyword ExtractManifestKeyword(XmlElement e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            ManifestKeyword result = new ManifestKeyword();
            // The text is trimmed and never null. The flags come from the Implicit and
            // CaseSensitive attributes through the ReadAttributeBoolean extension.
            result.Text = e.InnerText?.Trim() ?? String.Empty;
            result.IsImplicit = e.ReadAttributeBoolean("Implicit", true, false);
            result.IsCaseSensitive = e.ReadAttributeBoolean("CaseSensitive", true, false);
            return (result);
        }

        private IEnumerable<byte[]> ValidateAnchors()
        {
            // Flattens the anchors of every Keywords element under the root, in document order.
            // The query is deferred until the ToArray in InvalidateAnchors runs it.
            return (from e in this.DocumentElement.SelectNodes("m:Keywords", this.NM).OfType<XmlElement>()
                    from value in this.ExtractAnchors(e)
                    select value);
        }
        /// <summary>
        /// Invoke a suitable method in order to read out the publication identifier.
        /// </summary>
        /// <returns>Value returned.</returns>
        private string ValidatePublicationIdentifier()
        {
            // A root named UserManifest reads m:UPN and a root named RepositoryManifest reads
            // m:Location. Any other kind, including a root name that fails to parse, reads
            // m:PublicationIdentifier.
            switch (this.Template)
            {
                default:
                    return(this.ReadString("m:PublicationIdentifier"));
                case ManifestKind.UserManifest:
                    return (this.ReadString("m:UPN"));
                case ManifestKind.RepositoryManifest:
                    return (this.ReadString("m:Location"));
            }
        }

        #endregion
        #region Manifest canned readout fragments
        /// <summary>
        /// Resolves xpath relative to container, which defaults to the root, and uses the first
        /// match: an element gives its inner text, an attribute gives its value, and no match gives
        /// null. Text nodes, such as a text() step returns, and other node types raise
        /// NotSupportedException.
        /// </summary>
        private string ReadString(string xpath, XmlElement container = null)
        {
            container = container ?? this.DocumentElement;
            XmlNode node = container.SelectSingleNode(xpath, this.NM);
            switch (node)
            {
                case XmlElement element:
                    return (element.InnerText);
                case XmlAttribute attribute:
                    return (attribute.Value);
                case null:
                    return (null);
                default:
                    throw new NotSupportedException($"E4424-03: node {node.NodeType} was not supported.");
            }
        }
        private DateTime ReadDateTime(string xpath, XmlElement container = null, bool optional = false)
        {
            // A null from ReadString means the element is absent, while empty text is not null and
            // fails parsing. DateTime.TryParse here uses the current culture, so the accepted
            // formats follow the thread's culture settings.
            var rs = this.ReadString(xpath, container);
            // No datetime argument given?
            if (rs != null)
            {
                // Datetime text argument is malformed?
                if (!DateTime.TryParse(rs, out DateTime result))
                    throw new ArgumentException("E4983-09: datetime argument malformed.");
                return (result);
            }
            // Optional case?
            if (optional)
                return (default);
            // Exception case
            throw new ArgumentException($"E4983-08: element {xpath.Quote()} required.");
        }

        private PublicationACL ReadAccessControl(string xpath)
        {
            // A missing AccessControl element yields an empty ACL rather than null, so
            // SetPermissions can always merge into it.
            var node = this.DocumentElement.SelectSingleNode(xpath, this.NM);
            switch (node)
            {
                default:
                    throw new ArgumentException("E4424-05: node type not supported.");
                case null:
                    return (new PublicationACL());
                case XmlElement element:
                    return (this.ReadAclFromElement(element));
            }
        }


        private PublicationACL ReadAclFromElement(XmlElement element)
        {
            var result = new PublicationACL();
            foreach (var pe in element.ChildNodes.OfType<XmlElement>())
            {
                // Each child element's local name must match a PublicationPermission member
                // exactly, case included. Any other name throws ArgumentException.
                if (!Enum.TryParse<PublicationPermission>(pe.LocalName, false, out PublicationPermission permission))
                    throw new ArgumentException($"E4424-06: permission {pe.LocalName.Quote()} was not accepted.");
                // Entries are split on spaces and line breaks only, then trimmed. For example, the
                // text "u1 u2\n u3" yields three entries for the same permission.
                // WriteAclToElements writes the same space-separated form back.
                var entrylist = pe.InnerText.Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim()).ToArray();
                foreach (var entry in entrylist)
                    result.WithEntry(entry, permission);
            }
            return (result);
        }

        /// <summary>
        /// Read an unordered set of keyord-style strings from the manifest file.
        /// </summary>
        /// <param name="xpath">Location.</param>
        /// <returns>Set of keywords with no duplicates.</returns>
        private HashSet<string> ReadKeywords(string xpath)
        {
            // Blank elements are dropped before trimming, and the HashSet collapses exact
            // duplicates. So "a" and " a " count once, but "a" and "A" stay distinct.
            var rselements = this.DocumentElement.SelectNodes(xpath, this.NM).OfType<XmlElement>()
                       .Select(e => e.InnerText)
                       .Where(e => !String.IsNullOrWhiteSpace(e))
                       .Select(e => e.Trim());
            var result = new HashSet<string>(rselements);
            return (result);
        }

        /// <summary>
        /// Read repositories helper.
        /// </summary>
        /// <param name="xpath">Repository list location.</param>
        /// <returns>Set of repository locations.</returns>
        private OrderedSet<string> ReadRepositories(string xpath)
        {
            // Each Repository child's text is normalized by RepositoryUriValidator. Distinct then
            // drops exact, case-sensitive duplicates, and OrderedSet keeps the first-seen document
            // order.
            var result = new OrderedSet<string>(
                (from e in this.DocumentElement.SelectNodes(xpath + "/m:Repository", this.NM).OfType<XmlElement>()
                from u in this.ReadRepository(e)
                select u).Distinct());
            return (result);
        }
        private IEnumerable<string> ReadRepository(XmlElement e)
        {
            // Because this is an iterator, normalization runs only when the outer query enumerates
            // it, that is, when the Lazy holding Repositories or Publishers is first read.
            yield return RepositoryUriValidator.NormalizeRepositoryURI(e.InnerText);
        }

        private TransformationRules ReadTransformations(string xpath)
        {
            TransformationRules result = null;
            // Each child element of Transformations becomes one rule keyed by its local name. A
            // missing ApplyTo attribute gives an empty string from GetAttribute.
            foreach (var e in this.DocumentElement.SelectNodes(xpath + "/m:*", this.NM).OfType<XmlElement>())
            {
                result = result ?? new TransformationRules();
                result.AddRule(e.LocalName, e.GetAttribute("ApplyTo"));
            }
            // Returns null, not an empty rule set, when Transformations is absent or has no child
            // elements. The Transformations property can therefore be null.
            return(result);
        }

        /// <summary>
        /// Process the publications from the XML file.
        /// Publications entry represents a content item referenced from the manifest.
        /// </summary>
        /// <param name="xpath">Publications element.</param>
        /// <returns>Set of result entries. Any entry may have zero or more bindings, 
        /// aka multiple bindings.</returns>
        private IEnumerable<PublicationResult> ReadPublications(string xpath)
        {
            // The iterator queries nothing until it is enumerated, and each enumeration runs the
            // XPath again. The Lazy in InvalidatePublications snapshots it once, while
            // GetNotifications hands the live iterator to the caller.
            foreach (XmlElement element in this.DocumentElement.SelectNodes(xpath, this.NM).OfType<XmlElement>())
            {
                yield return this.ReadPublication(element);
            }
        }

        private PublicationResult ReadPublication(XmlElement e)
        {
            PublicationResult result = new PublicationResult();
            // ContentKey and ContentType are mandatory (nothrow false) while Index is optional.
            // The key attribute holds the Base32 text that SetAttributeKey writes.
            result.ContentKey = e.ReadAttributeBinary32("ContentKey", nothrow: false);
            result.ContentType = e.ReadAttributeString("ContentType", nothrow: false);
            result.Index = e.ReadAttributeString("Index", nothrow: true);
            result.Bindings = new List<PublicationBinding>();
            foreach (var be in e.SelectNodes("m:Binding", NM).OfType<XmlElement>())
            {
                PublicationBinding pb = new PublicationBinding();
                pb.AnchorKey = be.ReadAttributeBinary32("AnchorKey", nothrow: false);
                pb.RepositoryURI = be.ReadAttributeString("RepositoryURI", nothrow: false);
                pb.PublicationTime = be.ReadAttributeDateTime("PublicationTime", nothrow: true);
                // Every binding read back is marked Published, even though SetPublications writes
                // only bindings whose disposition was Attached.
                pb.Disposition = PublicationBindingDisposition.Published;
                result.Bindings.Add(pb);
            }
            return (result);
        }

        private PublisherInfo ReadPublisherInfo(string xpath)
        {
            PublisherInfo result = null;
            XmlElement ppe = this.DocumentElement.SelectSingleNode(xpath, this.NM) as XmlElement;
            // Returns null when the PublisherInfo element is absent. Once the element exists,
            // PublisherName and Version are both mandatory.
            if (ppe != null)
            {
                result = new PublisherInfo();
                result.PublisherName = ppe.ReadAttributeString("PublisherName", nothrow: false);
                result.Version = ppe.ReadAttributeInt32("Version", nothrow: false);
            }
            return (result);
        }

        /// <summary>
        /// Process the participants from the XML file.
        /// </summary>
        /// <param name="xpath">Participants element.</param>
        /// <returns>Set of participant entries.</returns>
        private IEnumerable<SharingParticipant> ReadParticipants(string xpath)
        {
            foreach (var element in this.DocumentElement.SelectNodes(xpath + "/m:Participant", this.NM).OfType<XmlElement>())
            {
                yield return ReadParticipant(element);
            }
        }

        private SharingParticipant ReadParticipant(XmlElement element)
        {
            var result = new SharingParticipant();
            result.UserName = element.ReadAttributeString("UserName", nothrow: false);
            // Role is optional. When present it is matched ignoring case, and an unknown name logs
            // W4545-06 and falls back to SharingRole.None instead of failing.
            var rolename = element.ReadAttributeString("Role", nothrow: true);
            if (rolename != null)
            {
                if (Enum.TryParse<SharingRole>(rolename, true, out SharingRole role))
                    result.Role = role;
                else
                {
                    this.Warning(true, $"W4545-06: participant role {rolename.Quote()} was not supported.");
                    result.Role = SharingRole.None;
                }
            }
            return (result);
        }

        private PublicationReference ReadReference(XmlElement element)
        {
            PublicationReference result = new PublicationReference();
            // The identifier is the trimmed element text. Repository and Relation come from
            // attributes through ReadString's attribute branch and are null when absent.
            result.PublicationIdentifier = element.InnerText?.Trim();
            result.RepositoryLocation = this.ReadString("@Repository", element);
            result.Relation = this.ReadString("@Relation", element);
            return (result);
        }

        private IEnumerable<PublicationReference> ReadReferences(string xpath)
        {
            // The XPath selects only Reference elements, so the cast inside foreach holds for
            // every node.
            foreach (XmlElement element in this.DocumentElement.SelectNodes(xpath, this.NM))
            {
                yield return this.ReadReference(element);
            }
        }

        /// <summary>
        /// Read the class of manifest document in use.
        /// </summary>
        /// <param name="xpath">Path location of the manifest kind form.</param>
        /// <returns>Set flag type of the class of manifest kind the document type is.</returns>
        private ManifestKind ReadManifestKind(string xpath)
        {
            // Starts as Unspecified so that a missing element reports Unspecified. For unparseable
            // text, TryParse overwrites result with the enum's default, and a warning is logged
            // instead of an exception.
            var result = ManifestKind.Unspecified;
            var rs = this.ReadString(xpath);
            if(rs != null)
            {
                if (!Enum.TryParse<ManifestKind>(rs, out result))
                    Warning(true, $"W4951-05: manifest kind argument {rs.Quote()} was not supported.");
            }
            return (result);
        }

        private IEnumerable<ServiceDescriptor> ReadServiceDescriptors(string xpath)
        {
            foreach (XmlElement element in this.DocumentElement.SelectNodes(xpath, this.NM))
            {
                yield return this.ReadServiceDescriptor(element);
            }
        }

        private ServiceDescriptor ReadServiceDescriptor(XmlElement element)
        {
            var result = new ServiceDescriptor();
            // Kind is mandatory and Location optional, mirroring SetServices, which omits Location
            // when it is empty.
            result.ServiceKind = element.ReadAttributeString("Kind", nothrow: false);
            result.Location = element.ReadAttributeString("Location", nothrow: true);
            return (result);
        }
        #endregion
        #region Validation

        private void ReportValidationEvent(object sender, ValidationEventArgs e)
        {
            // Handler passed to XmlDocument.Validate. It records the event's exception whatever
            // its severity, so schema warnings also count as failures; the message is logged only
            // when tracing is on.
            string location = null;
            var xsee = e.Exception;
            this._validationerrors.Add(e.Exception);
            if (xsee != null)
                location = $" at ({xsee.LineNumber},{xsee.LinePosition})";
            Warning(this.Verbose, $"W4431-10: XML manifest validation failed{location}:", e.Exception);
        }

        /// <summary>
        /// Validate the manifest file using the schema provided.
        /// </summary>
        /// <param name="nothrow">Do not throw if validation failed.</param>
        /// <returns>True if validated, false otherwise.</returns>
        /// <exception cref="ManifestValidationException">If manifest validation was not successful.</exception>
        internal bool ValidateSchema(bool nothrow)
        {
            // Clearing first makes the result reflect this run only. ReportValidationEvent then
            // refills the list.
            this._validationerrors.Clear();
            // With a handler supplied, XmlDocument.Validate reports problems through it instead of
            // throwing. It uses the XmlSchemaSet assigned to Schemas in the constructor.
            this.Validate(this.ReportValidationEvent);
            if (this._validationerrors.Any())
            {
                Warning(this.Verbose, $"W4440-01: XML manifest schema error:",
                    this._validationerrors.Select(e => e.Message).ToSeparatorList("\n"),
                    this.ToDebugString());
                // With nothrow set, failures are reported only through the false return value and
                // through the Error and ValidateErrors properties.
                if (!nothrow)
                    throw new ManifestValidationException(
                        $"E4435-11: DORLERIA manifest {this.ManifestKindText.Quote()} schema validation:", this._validationerrors);
            }
            return (this._validationerrors.Count == 0);
        }
        #endregion
        #region IPublicationManifest interface implementation

        public string GetPropertyText(string propname)
        {
            // A name without a colon is treated as a root child, so "Author" becomes "m:Author". A
            // name with a colon is used as a full XPath, so "m:PublisherInfo/@Version" returns
            // that attribute's value.
            var expr = propname.Contains(':') == false ? "m:" + propname : propname;
            return this.ReadString(expr);
        }

        public bool GetPropertyBoolean(string propname)
        {
            bool result = false;
            // Unlike GetPropertyText, the prefix is always added. A missing element returns false.
            // Present text must be accepted by bool.Parse, such as "true" or "False"; anything
            // else throws FormatException.
            var expr = "m:" + propname;
            var text = this.ReadString(expr);
            if (text != null)
                result = bool.Parse(text);
            return (result);
        }

        public IEnumerable<PublicationResult> GetNotifications(SharingParticipant sp)
        {
            // Reads the Notification children of the matching Participant, which use the same
            // layout as Publication elements. The iterator is not cached, so each enumeration
            // reads the current DOM.
            return (this.ReadPublications("m:Participants/m:Participant[@UserName=" + sp.UserName.Quote() + "]/m:Notification"));
        }

        #endregion
        #region IPublicationManifestTemplate interface implementation

        public override void Save(Stream s)
        {
            // Produces indented output without an XML declaration. Disposing the writer flushes it
            // into s.
            using (XmlWriter xw = XmlWriter.Create(s, 
                new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true }))
            {
                this.WriteTo(xw);
            }
        }
        /// <summary>
        /// Throwing variant exposed through the template interface. It raises
        /// ManifestValidationException on any validation event.
        /// </summary>
        public void ValidateSchema()
            => this.ValidateSchema(nothrow: false);
        /// <summary>
        /// With append, the value is added to the text the property has.
        /// </summary>
        public void SetPropertyText(string propname, string value, bool required = false, bool append = false)
        {
            // Null, empty and whitespace-only values all mean "no value": they throw when required
            // is set, and otherwise remove the element.
            value = String.IsNullOrWhiteSpace(value) ? null : value.Trim();
            if (value == null && required)
                throw new ArgumentException($"E4950-05: property {propname.Quote()} value required.");
            if (value != null)
            {
                var container = this.GetContainer(propname);
                // Append concatenates without a separator, so existing "ab" plus "cd" gives
                // "abcd". The property is always a direct child of the root, appended at the end
                // when missing.
                container.InnerText = append ? container.InnerText + value : value;
                // Full invalidation, since the edited property may back any cached value. This
                // also empties the validation error list.
                this.Invalidate();
            }
            else
                this.RemoveContainer(propname);
        }

        public void RemoveProperty(string propname)
        {
            this.RemoveContainer(propname);
        }

        public void SetPermission(string username, PublicationPermission permission)
        {
            // The current ACL with the new entry is written back in replace mode, so
            // SetPermissions normalizes it instead of merging it into itself.
            SetPermissions(this.AccessControl.WithEntry(username, permission), true);
        }
        public void SetPermissions(PublicationACL acl, bool replace = false)
        {
            // Read before the container is cleared: if the Lazy had not run yet, reading it after
            // RemoveAll would parse an empty AccessControl element.
            var currentacl = this.AccessControl;
            // Replace mode keeps only the given ACL, normalized. Otherwise the given ACL is merged
            // into the current one.
            var newacl = replace ? acl.Normalize() : currentacl.Merge(acl);
            var container = this.GetContainer("AccessControl");
            // XmlElement.RemoveAll drops both the child elements and the attributes of
            // AccessControl before the permission groups are rewritten.
            container.RemoveAll();
            foreach(var element in this.WriteAclToElements(newacl))
                container.AppendChild(element);
            // Only the ACL cache is reset, because no other cached value reads AccessControl.
            InvalidateAccessControl();
        }
        /// <summary>
        /// Set publications.
        /// </summary>
        /// <param name="publications">Publication set.</param>
        /// <param name="sp">Sharing participant.</param>
        public void SetPublications(IEnumerable<PublicationResult> publications, SharingParticipant sp)
        {
            // Null is treated as an empty list, which clears the target container.
            publications = publications ?? new List<PublicationResult>();
            var elementname = sp == null ? "Publication" : "Notification";
            // With no participant, entries go into the root Publications element as Publication
            // elements. With a participant, they go into that participant's element as
            // Notification elements, and GetParticipant creates the element when missing.
            var container = sp == null ? this.GetContainer("Publications") : this.GetParticipant(sp);
            // Removing child nodes one by one clears the old entries but keeps the participant's
            // UserName and Role attributes, which RemoveAll would also drop.
            while (container.FirstChild != null)
                container.RemoveChild(container.FirstChild);
            foreach (var pubresult in publications)
            {
                // Only Attached bindings are written. A publication with none is skipped entirely
                // and disappears from the document.
                PublicationBinding[] attachedbindings = pubresult.Bindings
                    .Where(eb => eb.Disposition == PublicationBindingDisposition.Attached)
                    .ToArray();
                if (attachedbindings.Length == 0)
                    continue; // No attachments no publications
                // Create element
                var pee = this.CreateElement(elementname, this.DocumentElement.NamespaceURI);
                this.SetAttributeKey(pee, "ContentKey", pubresult.ContentKey);
                pee.SetAttribute("ContentType", pubresult.ContentType);
                pee.SetAttribute("Index", pubresult.Index);
                foreach (var anchor in attachedbindings)
                {
                    var ae = this.CreateElement("Binding", this.DocumentElement.NamespaceURI);
                    this.SetAttributeKey(ae, "AnchorKey", anchor.AnchorKey);
                    ae.SetAttribute("RepositoryURI", anchor.RepositoryURI);
                    // Uses the round-trip "O" format, which keeps fractional seconds and the
                    // DateTime kind.
                    ae.SetAttribute("PublicationTime", anchor.PublicationTime.ToString("O"));
                    pee.AppendChild(ae);
                }
                container.AppendChild(pee);
            }
            // Only the publication cache is reset; notifications are not cached, since
            // GetNotifications reads them on each call.
            this.InvalidatePublications();
        }


        public void SetKeywords(IEnumerable<ManifestKeyword> keywords)
        {
            // Removing the Keywords element first leaves no keywords for an empty input, and any
            // non-empty input makes AddKeywords rewrite the container from the cache.
            this.ClearKeywords();
            this.AddKeywords(keywords);
        }
        public void SetKeywords(params string[] keywords)
        {
            // Adds to the existing keywords without clearing them first. Each text becomes a
            // keyword with default flag values.
            this.AddKeywords(keywords.Select(e => new ManifestKeyword() { Text = e }));
        }
        public void AddKeywords(IEnumerable<ManifestKeyword> keywords)
        {
            bool modified = false;
            foreach (var keyword in keywords)
            {
                // Modifies the cached list in place. A keyword counts as a change only when Add
                // reports true.
                if (this._keywords.Value.Add(keyword))
                    modified = true;
            }
            if(modified)
            {
                // The whole Keywords container is rebuilt from the modified cache, and only
                // afterwards is the cache reset. Resetting first would reload from the unchanged
                // DOM and lose the additions.
                var container = this.GetContainer("Keywords");
                container.RemoveAll();
                foreach (var entry in this.Keywords)
                {
                    var ke = this.CreateElementLocal("Text");
                    ke.InnerText = entry.Text ?? String.Empty;
                    ke.WriteAttributeBoolean("Implicit", entry.IsImplicit, defaultvalue: false);
                    ke.WriteAttributeBoolean("CaseSensitive", entry.IsCaseSensitive, defaultvalue: false);
                    container.AppendChild(ke);
                }
                // Also resets the anchors, which hash the rewritten Text elements.
                this.InvalidateKeywords();
            }
        }
        public void AddAnchor(byte[] anchor)
        {
            // The duplicate check compares the Base32 text of existing Anchor children exactly, so
            // adding the same bytes twice leaves a single element.
            var anchorblob = anchor.ToBase32();
            var container = this.GetContainer("Keywords");
            var query = "m:Anchor[text() = " + anchorblob.CQuote() + "]";
            if (container.SelectSingleNode(query, this.NM) == null)
            {
                var ae = this.CreateElement("Anchor", this.DocumentElement.NamespaceURI);
                ae.InnerText = anchorblob;
                container.AppendChild(ae);
                // Only the anchor cache is reset, since the keyword list ignores Anchor elements.
                this.InvalidateAnchors();
            }
        }
        public void SetPublishers(IEnumerable<string> locations)
        {
            XmlElement container = null;
            // Normalize text
            locations = locations.Select(RepositoryUriValidator.NormalizeRepositoryURI);
            // Remove existing publisher container and create a new one
            this.RemoveContainer("Publishers");
            // The container is created inside the loop, so empty input leaves no Publishers
            // element at all. The normalizing Select is deferred and runs as this loop enumerates,
            // and RemoveContainer above already reset every cache if an old element existed.
            foreach (var publisher in locations)
            {
                container = container ?? this.GetContainer("Publishers");
                XmlElement ug = this.CreateElement("Repository", this.DocumentElement.NamespaceURI);
                ug.InnerText = publisher;
                container.AppendChild(ug);
            }
            this.InvalidatePublishers();
        }

        public void AddReference(PublicationReference pubref)
        {
            var container = this.GetContainer("References");
            // Lookup values are trimmed, Unicode-normalized and whitespace-collapsed. The
            // identifier is mandatory, so a null one throws ArgumentNullException.
            var rel = this.NormalizeText(pubref.Relation, optional: true);
            var rep = this.NormalizeText(pubref.RepositoryLocation, optional: true);
            var puid = this.NormalizeText(pubref.PublicationIdentifier);
            // Matches a Reference with the same text and the same presence and value for each
            // attribute. For example, with no Relation the query requires not(@Relation), so a
            // reference that carries a Relation counts as a different entry.
            var query = "m:Reference[text()=" + puid.Quote()
                + " and " + (rel == null ? "not(@Relation)" : "@Relation=" + rel.Quote())
                + " and " + (rep == null ? "not(@Repository)" : "@Repository=" + rep.Quote())
                + "]";
            // When a match exists, nothing changes and no cache is reset.
            if (!(container.SelectSingleNode(query, this.NM) is XmlElement ue))
            {
                ue = this.CreateElement("Reference", this.DocumentElement.NamespaceURI);
                if (pubref.Relation != null)
                    ue.SetAttribute("Relation", pubref.Relation);
                if (pubref.RepositoryLocation != null)
                    ue.SetAttribute("Repository", pubref.RepositoryLocation);
                ue.InnerText = pubref.PublicationIdentifier;
                container.AppendChild(ue);
                this.InvalidateReferences();
            }
        }
        public void AddRepository(string location)
        {
            location = RepositoryUriValidator.NormalizeRepositoryURI(location);
            // Duplicates are detected case-insensitively against the cached list, whose entries
            // are already normalized by ReadRepositories.
            if (!this.Repositories.Any(u => u.Equals(location, StringComparison.InvariantCultureIgnoreCase)))
            {
                var container = this.GetContainer("Repositories");
                XmlElement ux = this.CreateElement("Repository", this.DocumentElement.NamespaceURI);
                ux.InnerText = location;
                container.AppendChild(ux);
                this.InvalidateRepositories();
            }
        }

        public void RemoveRepository(string location)
        {
            location = RepositoryUriValidator.NormalizeRepositoryURI(location);
            // Passing false keeps a missing Repositories element missing; found is then null and
            // nothing happens.
            var container = this.GetContainer("Repositories", false);
            var found = container?.ChildNodes.OfType<XmlElement>()
                .Where(ux => ux.InnerText.Equals(location, StringComparison.InvariantCultureIgnoreCase)).ToList();
            if (found?.Count > 0)
            {
                found.ForEach(ux => container.RemoveChild(ux));
                this.InvalidateRepositories();
            }
        }

        public void AddRepositories(IEnumerable<string> arguments)
        {
            // Here the existing set uses the default case-sensitive comparer. ToHashSet on the
            // input also drops duplicates within the arguments themselves.
            var existing = this.Repositories.ToHashSet();
            var newlocations = arguments.Select(RepositoryUriValidator.NormalizeRepositoryURI)
                .Where(u => !existing.Contains(u)).ToHashSet();
            if(newlocations.Any())
            {
                var container = this.GetContainer("Repositories");
                foreach (var u in newlocations)
                {
                    XmlElement ux = this.CreateElement("Repository", this.DocumentElement.NamespaceURI);
                    ux.InnerText = u;
                    container.AppendChild(ux);
                }
                this.InvalidateRepositories();
            }
        }


        public void ClearKeywords()
        {
            // RemoveContainer resets every cache only when the element existed. The explicit
            // InvalidateKeywords resets keywords and anchors even when it did not.
            this.RemoveContainer("Keywords");
            this.InvalidateKeywords();
        }

        public void AddParticipant(SharingParticipant sp)
        {
            // Create/obtain participant element
            var pe = this.GetParticipant(sp);
            // Also overwrites Role on an existing participant, since GetParticipant sets Role only
            // when it creates the element.
            pe.SetAttribute("Role", sp.Role.ToString());
            this.InvalidateParticipants();
        }

        public void AddParticipants(SharingGroup sgroup)
        {
            foreach (var participant in sgroup.Participants)
            {
                this.AddParticipant(participant);
            }
        }
        public bool RemoveParticipant(string username)
        {
            bool removed = false;
            // Passing false keeps this method from adding an empty Participants element. The
            // container is left in place after its last participant is removed.
            var container = this.GetContainer("Participants", createif: false);
            if (container != null)
            {
                // Locate existing participant
                var pe = container.SelectSingleNode(this.GetParticipantQuery(username), this.NM) as XmlElement;
                if (pe != null)
                {
                    // Remove element
                    container.RemoveChild(pe);
                    removed = true;
                    this.InvalidateParticipants();
                }
            }
            return (removed);
        }


        public void SetServices(IEnumerable<ServiceDescriptor> services)
        {
            // A null or empty sequence leaves existing services untouched. Otherwise new Service
            // elements are appended after any existing ones, without clearing them.
            if (services?.Any()??false)
            {
                var container = this.GetContainer("Services");
                foreach (var service in services)
                {
                    var element = this.CreateElement("Service", this.DocumentElement.NamespaceURI);
                    element.SetAttribute("Kind", service.ServiceKind);
                    if (!String.IsNullOrEmpty(service.Location))
                        element.SetAttribute("Location", service.Location);
                    container.AppendChild(element);
                }
                this.InvalidateServices();
            }
        }

        public void SetPublisherInfo(PublisherInfo info)
        {
            // Attributes are set on the existing or newly created PublisherInfo element, and then
            // only its cache is reset.
            XmlElement container = this.GetContainer("PublisherInfo");
            container.WriteAttributeString("PublisherName", info.PublisherName, writenull: false);
            container.WriteAttributeDateTime("PublicationTime", info.PublicationTime);
            container.WriteAttributeInt32("Version", info.Version);
            this.InvalidatePublisherInfo();
        }
        #endregion
        #region Manipulation helper methods

        private XmlElement CreateElementLocal(string localname)
        {
            // Creating elements in the root's namespace is what makes them visible to the "m:"
            // queries. An element outside that namespace would be skipped by every reader here.
            return (this.CreateElement(localname, this.DocumentElement.NamespaceURI));
        }

        /// <summary>
        /// Take a blob of data, encode it into Base32 string and write it to XML attribute.
        /// </summary>
        /// <param name="pe">XML element to tamper with.</param>
        /// <param name="aname">Name of the XML attribute.</param>
        /// <param name="value">Binary data to encode.</param>
        private void SetAttributeKey(XmlElement pe, string aname, byte[] value)
        {
            // ReadPublication reads these attributes back through ReadAttributeBinary32.
            pe.SetAttribute(aname, Base32Encoding.GetString(value));
        }

        /// <summary>
        /// Obtain a child element to the document element, creating it if not present.
        /// </summary>
        /// <param name="localname">Local XML element name.</param>
        /// <param name="createif">Requested to create if not present.</param>
        /// <returns>Existing or newly created child element.</returns>
        private XmlElement GetContainer(string localname, bool createif = true)
        {
            // Searches only direct children of the root; for example, "Keywords" finds m:Keywords
            // under the root. A newly created element is appended as the root's last child. The
            // non-short-circuit & gives the same result as &&.
            var e = this.DocumentElement.SelectSingleNode("m:" + localname, this.NM) as XmlElement;
            if (e == null & createif)
            {
                e = this.CreateElement(localname, this.DocumentElement.NamespaceURI);
                this.DocumentElement.AppendChild(e);
            }
            return (e);
        }

        /// <summary>
        /// Return a participant element container for the given participant object.
        /// </summary>
        /// <param name="sp">Participant whose element to obtain or create.</param>
        /// <param name="createif">True if a new element must be created if one did not exist.</param>
        /// <returns>Registered participant element container.</returns>
        private XmlElement GetParticipant(SharingParticipant sp, bool createif = true)
        {
            var username = sp.UserName;
            // The check runs before the Participants container is touched, so an invalid name
            // throws ApplicationException without changing the DOM.
            this.Check(UserNameValidator.IsValidUserName(username),
                $"E4523-21: participant username missing or malformed.");
            // Check if the participant exists in the list already
            var container = this.GetContainer("Participants", createif: true);
            // The Participants container is always created above, even when createif is false.
            // Only the participant element itself honors createif, and the method returns null
            // when that element is absent.
            var element = container.SelectSingleNode(this.GetParticipantQuery(username), this.NM) as XmlElement;
            if (element == null & createif)
            {
                element = this.CreateElement("Participant", this.DocumentElement.NamespaceURI);
                element.SetAttribute("UserName", username);
                element.SetAttribute("Role", sp.Role.ToString());
                container.AppendChild(element);
            }
            return (element);
        }

        private void RemoveContainer(string localname)
        {
            // Full reset, since the removed child may back any cached value.
            var element = this.DocumentElement.SelectSingleNode("m:" + localname, this.NM);
            if (element != null)
            {
                this.DocumentElement.RemoveChild(element);
                this.Invalidate();
            }
        }
        private IEnumerable<XmlElement> WriteAclToElements(PublicationACL acl)
        {
            // Produces one element per permission, named after the enum value and holding
            // space-separated UPNs; for example, two Read entries become one Read element with "u1
            // u2". The sequence is lazy, so the elements are created while SetPermissions appends
            // them.
            return (acl.Entries.GroupBy(e => e.Permission)
                    .Select(e =>
                    {
                        var element = this.CreateElement(e.Key.ToString(), this.DocumentElement.NamespaceURI);
                        element.InnerText = e.Select(u => u.UPN).ToSeparatorList(" ");
                        return (element);
                    }));
        }
        #endregion
        #region SubValidation
        /// <summary>
        /// Normalize manifest keyword.
        /// </summary>
        /// <param name="argument">Argument string.</param>
        /// <param name="optional">Argument is optional.</param>
        /// <returns>Trimmed string.</returns>
        private string NormalizeText(string argument, bool optional = false)
        {
            // For example, "  a \t\n b " becomes "a b". Normalize applies Unicode form C, so
            // composed and decomposed spellings yield the same string afterwards.
            if (argument == null)
            {
                if (optional)
                {
                    return (null);
                }
                else
                    throw new ArgumentNullException(nameof(argument));
            }
            string result = argument.Trim().Normalize();
            result = new Regex(@"\s+").Replace(result, m => " ");
            return (result);
        }

        private IEnumerable<byte[]> ExtractAnchors(XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                // Direct text children and Text elements are hashed after NormalizeText, and
                // Anchor elements are Base32-decoded as AddAnchor wrote them. Any other element
                // throws while anchors are evaluated, and other node types are skipped.
                switch (node.NodeType)
                {
                    case XmlNodeType.Text:
                        yield return NormalizeText(node.Value).ToSHA256();
                        break;
                    case XmlNodeType.Element:
                        switch (node.LocalName)
                        {
                            default:
                                throw new ArgumentException($"E4506-10: keyword element {node.LocalName.CQuote()} was not supported.");
                            case "Anchor":
                                yield return Base32Encoding.GetBytes(node.InnerText);
                                break;
                            case "Text":
                                yield return NormalizeText(node.InnerText).ToSHA256();
                                break;
                        }
                        break;
                }
            }
        }
        #endregion
        #region Various embedded helper methods


        private string GetParticipantQuery(string username)
        {
            // Builds the XPath that GetParticipant and RemoveParticipant use to find a participant
            // by its UserName attribute.
            return "m:Participant[@UserName=" + username.Quote() + "]";
        }
        #endregion
        #region XML helper methods, attributes and extraction
        static object _schemalock = new object();


        #endregion
    }
}
