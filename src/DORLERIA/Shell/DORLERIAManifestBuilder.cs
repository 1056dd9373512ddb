/*
 * Assembles a publication manifest and the set of file changes that goes with it, from values
 * given through properties and fluent With methods. Derived values such as the working context,
 * include files, template, manifest to publish, change set, repositories and services are held in
 * Lazy fields. Setters replace these fields through the Invalidate methods, so each value is
 * recomputed when next read. The template is read from the manifest file when that file exists, or
 * else created from Kind, and is then filled in according to its manifest kind. Save compares a
 * change set holding the serialized manifest and the include files with what the working projector
 * holds, and writes the difference.
 */
using DORLERIA.Changes;
using DORLERIA.Configuration;
using DORLERIA.Content;
using DORLERIA.Converters;
using DORLERIA.Diagnostics;
using DORLERIA.Extensions;
using DORLERIA.FileSystems;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using DORLERIA.Manifest.Builder;
using DORLERIA.Namespaces;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using DORLERIA.Security;
using DORLERIA.Validation;
using Common;
using Common.Collections;
using Security.Context;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Shell
{
    /// <summary>
    /// The explicitly implemented IPublicationSource members near the end forward access control,
    /// anchors and publication reports to the current template, so reading any of them builds the
    /// template if it is not yet built.
    /// </summary>
    public class DORLERIAManifestBuilder : IPublicationSource
    {
        public DORLERIAManifestBuilder()
        {
            // ByteArrayComparer makes two arrays with the same bytes count as one anchor; the
            // default comparer would compare by reference and keep both.
            _anchors = new HashSet<byte[]>(new ByteArrayComparer());
            _givenrepositories = new HashSet<IRepositoryLocator>();
            _overlays = new Dictionary<string, OverlayFile>();
            _properties = new Dictionary<string, string>();
            _givenservices = new List<ServiceDescriptor>();
            _includechangesets = new();

            // Installs the first set of Lazy fields; until this runs they are null, and the first
            // read of WC, IncludeFiles or Template would throw.
            Invalidate();
        }

        public override string ToString() => GetType().Name;




        // ATTRIBUTES

        

        public ISecurityContext Author
        {
            get => _givenauthor;
            // The author feeds the Author, UPN and Owner properties and the User-kind identifier
            // and keywords, so a new author needs a rebuilt template.
            set
            {
                _givenauthor = value;
                InvalidateTemplate();
            }
        }

        /// <summary>
        /// WasManifestLoaded only turns true once the template has been built from an existing
        /// file, and InvalidateTemplate turns it back to false; a projector alone is enough to
        /// allow saving.
        /// </summary>
        public bool CanManifestBeSaved => WasManifestLoaded || (Projector != null);

        /// <summary>
        /// Built on first read by ValidateChangeSet, which also validates the template schema and
        /// may add include files and overlays.
        /// </summary>
        public ChangeSet ChangeSet => _changeset.Value;

        public ICollectionManager? Collections { get; private set; }

        /// <summary>
        /// Read from the built template, so reading it can load or create the manifest.
        /// </summary>
        public string? CollectionTemplate => Template.GetPropertyText("CollectionTemplate");

        public string? CollectionURI { get; private set; } = null;

        public string ContentType => _contenttype.Value;

        public string? Description
        {
            get => _description;
            set
            {
                _description = value;
                InvalidateTemplate();
            }
        }

        public string? DisplayName
        {
            get => _displayname;
            set
            {
                _displayname = value;
                InvalidateTemplate();
            }
        }

        public bool EnableComments { get; set; }

        /// <summary>
        /// The include-file list survives template rebuilds and is replaced only when the projector
        /// or working directory changes. It copies WorkspaceProjector and LocalFileSystem on first
        /// read, so WithWorkspace and LocalFileSystem should be set before anything reads it.
        /// </summary>
        public IncludeFiles IncludeFiles => _includefiles.Value;

        public bool IsPublicationRequired => GetIsPublicationRequired();

        /// <summary>
        /// Only the keywords given to the builder; the implicit identifier and user keywords that
        /// PopulateKeywords adds appear only in the template.
        /// </summary>
        public IEnumerable<string> Keywords => _keywords.Keywords;

        public ManifestKind Kind
        {
            get => _manifestkind;
            set
            {
                _manifestkind = value;
                InvalidateTemplate();
            }
        }

        public IFileSystemProjector? LocalFileSystem { get; set; }

        public string? LogoURI
        {
            // Returns the name IncludeFiles gives the file resolved from the given URI, not the
            // given text; the first read after an invalidation registers that file as an include.
            get => _logouri.Value;
            set
            {
                _givenlogouri = value;
                InvalidateTemplate();
            }
        }

        /// <summary>
        /// Resolved in the same way as LogoURI. This value is written into the template only when
        /// the template is built, and WithMainContentURI sets the source URI.
        /// </summary>
        public string? MainContentURI => _maincontenturi.Value;

        public string? MessageIntent { get; set; }

        public string? ManifestFile { get; set; }

        /// <summary>
        /// A filtered clone of the template, rebuilt whenever the template is invalidated;
        /// ManifestToCapture below is the template itself, unfiltered.
        /// </summary>
        public IPublicationManifest ManifestToPublish => _manifestopublish.Value;

        public IPublicationManifest ManifestToCapture => Template;

        public string? NetworkLocations { get; set; }

        public IFileSystemProjector? Projector
        {
            // Reading this builds the working context. Setting it calls Invalidate, which discards
            // the working context, the include files and every template-derived value.
            get => WC.Projector;
            set => SetProjector(value);
        }

        public bool ParticipantNotificationRequired => Template.Template.IsNotificationRequired();

        public DateTime PublicationDate { get; set; }

        public string? PublicationIdentifier
        {
            get => _publicationidentifier;
            set => SetPublicationIdentifier(value);
        }

        /// <summary>
        /// Publications recorded on the template come first, followed by those passed to
        /// SetPublications; either part may be empty.
        /// </summary>
        public IEnumerable<PublicationResult> Publications => Template.Publications.Concat(_existingpublications ?? Array.Empty<PublicationResult>());

        public IEnumerable<PublicationReference>? References { get; set; }

        /// <summary>
        /// Computed once per template build from publication bindings plus repositories given
        /// directly.
        /// </summary>
        public IEnumerable<IRepositoryLocator> Repositories => _repositories.Value;

        public IEnumerable<ServiceDescriptor> Services => _services.Value;

        public SharingGroup? Sharing
        {
            get => _givenparticipants;
            // Setting this leaves the cached template as it is; the group is read again when the
            // template is next built.
            set => _givenparticipants = value;
        }

        protected IPublicationManifestTemplate Template => _template.Value;

        public bool WasManifestLoaded => _manifestoriginaldigest != null;

        protected WorkingContext WC => _workingcontext.Value;

        public string WorkingDirectory
        {
            // The getter returns the working context's URI, which is built from the projector and
            // the relative path, so it can differ from the text that was set and is null when no
            // projector is available.
            get => GetWorkingDirectory();
            set => SetWorkingDirectory(value);
        }

        public IFileSystemProjector? WorkspaceProjector { get; private set; }

        // PROTECTED ATTRIBUTES

        protected bool ShowValidation => ClassTrace.IsTraceEnabled(typeof(DORLERIAManifestBuilderValidationTraceFlag));

        /// <summary>
        /// Verbose is keyed to this class, while ShowValidation is keyed to a separate validation
        /// flag, so the two kinds of tracing can be enabled independently.
        /// </summary>
        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIAManifestBuilder));

        /// <summary>
        /// Fields prefixed "given" hold raw input; the Lazy fields beside them hold values derived
        /// from that input and are replaced by the Invalidate methods.
        /// </summary>
        private readonly ManifestKeywordList _keywords = new();

        private readonly OrderedSet<IRepositoryLocator> _givenpublishers = new();

        private ISecurityContext _givenauthor;
        private Lazy<WorkingContext> _workingcontext;
        private Lazy<IPublicationManifestTemplate> _template;
        private Lazy<IPublicationManifest> _manifestopublish;
        private Lazy<ChangeSet> _changeset;
        private Lazy<string> _contenttype;
        private string? _givenworkingdirectory;
        private IFileSystemProjector? _givenprojector;
        private Lazy<IncludeFiles> _includefiles;
        private readonly Dictionary<string, OverlayFile> _overlays;
        private readonly List<ChangeSet> _includechangesets;
        private readonly Dictionary<string, string> _properties;
        private string? _displayname;
        private string? _description;
        private ManifestKind _manifestkind;
        /// <summary>
        /// SHA-256 of the manifest file as read by CreateTemplate; non-null means the template came
        /// from a file.
        /// </summary>
        private byte[]? _manifestoriginaldigest;
        private readonly HashSet<byte[]> _anchors;
        private readonly HashSet<IRepositoryLocator> _givenrepositories;
        private Lazy<IRepositoryLocator[]> _repositories;
        private Lazy<IRepositoryLocator[]> _publishers;
        private string? _publicationidentifier;
        private Lazy<SharingGroup> _participants;
        private SharingGroup? _givenparticipants;
        private PublicationResult[]? _existingpublications;
        private Lazy<ServiceDescriptor[]> _services;
        private readonly List<ServiceDescriptor> _givenservices;
        private Lazy<string?> _logouri;
        private string? _givenlogouri;
        private Lazy<string?> _maincontenturi;
        private string? _givenmaincontenturi;

        protected void Trace(bool condition, string message, params object[] data)
        {
            // The header left-aligns the builder's name, which ToString gives as the class name,
            // in 30 characters, so trace lines from this class line up.
            if (condition)
            {
                Log.CreateDebug()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateWarning()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }



        // DEBUGGING

        public string ToDebugString()
        {
            // Building the change set here also builds the template and may add include files, so
            // debugging output is not free of side effects.
            var xs = new[] { Template.ToDebugString(), ChangeSet.ToDebugString() };
            return string.Join("\n", xs);
        }

        private void Check(bool condition, string? message)
        {
            // With a null message, the generic builder-check text is used instead.
            if (!condition) { throw new ApplicationException(message ?? "E4514-18: manifest builder check."); }
        }




        // VALIDATION



        private void Invalidate()
             => InvalidateWorkingContext();

        /// <summary>
        /// Only projector and working-directory changes reach this method. Replacing IncludeFiles
        /// here drops every include and overlay registration made so far, so those calls must come
        /// after the projector is set.
        /// </summary>
        private void InvalidateWorkingContext()
        {
            _workingcontext = new Lazy<WorkingContext>(ValidateWorkingContext);
            _includefiles = new Lazy<IncludeFiles>(ValidateIncludeFiles);

            InvalidateTemplate();
        }

        private IncludeFiles ValidateIncludeFiles()
        {
            // Reading WC first builds the working context, so the relative path and the projector
            // copied here are the ones in effect at first read.
            var result = new IncludeFiles
            {
                RelativePath = WC.RelativePath,
                WorkingDirectory = WorkingDirectory,
                Working = Projector,
                Workspace = WorkspaceProjector,
                LocalFileSystem = LocalFileSystem,
            };

            return result;
        }

        private void InvalidateTemplate()
        {
            // Clearing the digest makes WasManifestLoaded false until a rebuilt template has read
            // the file again.
            _manifestoriginaldigest = null;
            _template = new(ValidateTemplate);
            _manifestopublish = new(ValidateManifestToPublish);
            // The closures read the given URIs when evaluated, not when created, so a later
            // WithMainContentURI or WithLogoURI is seen by the next build.
            _maincontenturi = new(() => ValidateIncludeFile(_givenmaincontenturi));
            _logouri = new(() => ValidateIncludeFile(_givenlogouri));

            // Every value derived from the template is replaced together, so none of them can keep
            // a template that is out of date.
            InvalidateRepositories();
            InvalidatePublishers();
            InvalidateParticipants();
            InvalidateContentType();
            InvalidateChangeSet();
            InvalidateServices();
        }

        private void InvalidateServices()
        {
            _services = new(() => ValidateServices().ToArray());
        }

        private void InvalidateChangeSet()
        {
            _changeset = new(ValidateChangeSet);
        }

        private void InvalidateContentType()
        {
            _contenttype = new(ValidateContentType);
        }

        private void InvalidateRepositories()
        {
            _repositories = new(() => ValidateRepositories().ToArray());
        }

        private void InvalidatePublishers()
        {
            _publishers = new(() => ValidatePublishers().ToArray());
        }

        private void InvalidateParticipants()
        {
            _participants = new(ValidateParticipants);
        }

        private ChangeSet ValidateChangeSet()
        {
            // The schema check comes first, so an invalid template fails before content is
            // gathered.
            Template.ValidateSchema();

            var result = default(ChangeSet);

            var cs = new PublicationChangeSetBuilder(ManifestToPublish);
            // Following the logo and main-content links can add include files and replace HTML
            // files with rewritten overlays, so this must run before the include files are turned
            // into elements below.
            var purportedcontent = CollectContents();

            //
            // sanity:

            foreach (var xc in purportedcontent)
            {
                // Only the last path segment is compared; "docs/page.html" is checked as
                // "page.html", which matches the flattened link names that TranslateLink writes.
                var filename = Path.GetFileName(xc);

                if (!IncludeFiles.Contains(filename))
                {
                    Warning(condition: true, "E4957-16: content " + filename.Quote() + " was not included.");
                }
            }

            //
            // include explicit changesets:

            foreach (var cxs in _includechangesets)
            {
                // The builder is reassigned on each call, so each change set is merged on top of
                // the result of the previous ones, in the order given.
                cs = cs.WithElementsOf(cxs);
            }

            //
            // include overlay files:

            Trace(ShowValidation, "M4957-14: collect " + IncludeFiles.Count + " include files ...");

            foreach (var f in IncludeFiles.Files)
            {
                cs = cs.WithContent(f.Element);
            }

            //
            // include working content:

            switch (Kind)
            {
                case ManifestKind.Input:
                    // Input manifests also carry everything the working projector reads. This
                    // needs a projector; without one the null-forgiving access throws.
                    cs = cs.WithElementsOf(Projector!.IO.Read());
                    break;

                default:
                    break;
            }

            result = cs.Result;

            Trace(ShowValidation, "M4956-03: manifest [" + Kind + "] change-set:", result.ToDebugString());
            return result;
        }

        private IPublicationManifestTemplate ValidateTemplate()
        {
            var result = CreateTemplate();
            // Creation only decides where the template comes from; every property, keyword and
            // permission is applied in PopulateTemplate.
            result = PopulateTemplate(result);

            Trace(ShowValidation, "M4511-11: using manifest template " + result.Template + ":", result.ToDebugString(), Log.GetStackTrace());
            return result;
        }

        private WorkingContext ValidateWorkingContext()
        {
            var result = new WorkingContext();
            Uri? uri;

            // An empty or null directory means no URI. Text that does not parse as a URI fails
            // here, before any projector is considered.
            if (!string.IsNullOrEmpty(_givenworkingdirectory))
            {
                if (!Uri.TryCreate(_givenworkingdirectory, UriKind.RelativeOrAbsolute, out uri))
                {
                    throw new ArgumentException("E4510-31: bad working directory.");
                }
            }
            else
            {
                uri = null;
            }

            // When a projector is given, the directory must be relative and becomes a path inside
            // that projector; with no directory the projector root is used.
            if (_givenprojector != null)
            {
                result.Projector = _givenprojector;

                if (null == uri)
                {
                    result.RelativePath = null;
                }
                else if (!uri.IsAbsoluteUri)
                {
                    result.RelativePath = PathBuilder.Parse(uri.ToString()).ToPath();
                }
                else
                {
                    throw new ArgumentException("E4510-32: relative URI expected.");
                }
            }

            else if (null != uri)
            {
                // Without a projector, only an absolute file URI works: it is turned into a
                // projector on the URI's local path. Other schemes and relative text are rejected.
                if (uri.IsAbsoluteUri)
                {
                    switch (uri.Scheme)
                    {
                        case "file":
                            result.Projector = new LocalFileSystemProjector(uri.LocalPath);
                            break;

                        default:
                            throw new ArgumentException(
                                    "E4506-06: URI scheme " + uri.ToString().Quote() + " was not supported."
                                );
                    }
                }
                else
                {
                    throw new ArgumentException("E4510-33: relative URI expected.");
                }
            }

            //

            if (result.IsAvailable)
            {
                Trace(ShowValidation, "M4506-05: using projector " + result.GetURI().Quote() + ".");
            }

            return result;
        }

        private string ValidateContentType()
        {
            var result = Template.Template.GetManifestRepositoryContentType();

            Trace(ShowValidation, "M4506-08: using content-type " + result.Quote() + ".");
            return result;
        }

        private IPublicationManifest ValidateManifestToPublish()
        {
            var filter = SelectPropertyFilter();
            // The filter answers false for AccessControl and Publications, so those parts are left
            // out of the clone that is published.
            var result = XmlManifestFactory.Clone(Template, filter);
            return result;
        }

        private IEnumerable<IRepositoryLocator> ValidateRepositories()
        {
            // Each repository URI bound by any publication in the template is looked up once,
            // after Distinct removes repeated URIs.
            var manifestrepositories =
                (from p in Template.Publications from b in p.Bindings select b.RepositoryURI)
                    .Distinct()
                    .Select(r => RepositoryManager.Lookup(r))
                    .ToList();

            // Combined into a hash set, so a given repository equal to a bound one appears once;
            // the set does not keep the order in which repositories were added.
            var result =
                (from r in manifestrepositories.Concat(_givenrepositories)
                select r).ToHashSet();

            Trace(ShowValidation, "M4523-07: using repositories: " + (from r in result select r.Location).ToSeparatorList());

            return result;
        }

        /// <summary>
        /// Returns the live publisher set; InvalidatePublishers copies it into an array when the
        /// lazy value is read.
        /// </summary>
        public IEnumerable<IRepositoryLocator> ValidatePublishers() => _givenpublishers;

        private SharingGroup ValidateParticipants()
        {
            // The given group is merged first, then the participants already listed in the
            // template.
            var result = new SharingGroup()
                .WithGroup(Sharing)
                .WithParticipants(Template.Participants);

            return result;
        }

        private IEnumerable<ServiceDescriptor> ValidateServices()
        {
            var map = new Dictionary<string, ServiceDescriptor>();

            // Keyed by ServiceKind, so when two descriptors share a kind the one added later
            // replaces the earlier one.
            foreach (var s in _givenservices)
            {
                map[s.ServiceKind] = s;
            }

            return map.Values;
        }

        private string? ValidateIncludeFile(string? uri)
        {
            IncludeFile file;
            string? result = null;

            // A null URI returns null and leaves IncludeFiles untouched; otherwise the URI is
            // added as an include each time the lazy value is evaluated.
            if (uri != null)
            {
                file = IncludeFiles.Add(uri, IncludeDisposition.Unspecified);
                result = file.Name;
                Trace(ShowValidation, "M4957-12: using include file " + result.Quote() + " <- " + uri.Quote());
            }

            return result;
        }

        private Stream OpenFile(string path, FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read)
        {
            Trace(Verbose, "R4957-17: open file " + path + " ...");

            Stream content;

            // Overlays take precedence and are matched by the exact path string, so rewritten HTML
            // and generated certificate files shadow files of the same name in the projector.
            if (_overlays.TryGetValue(path, out OverlayFile? overlay))
            {
                content = overlay.Content;
            }
            else
            {
                FileStatus file;

                // The mode and access arguments apply only to projector files; an overlay stream
                // is returned as it is.
                if (((file = TryOpenFile(path)) != null) && (default != file.Projector))
                {
                    content = file.Projector.OpenFile(file.RelativePath!, mode, access);
                }
                else
                {
                    throw new FileNotFoundException("E4514-02: file " + path.Quote() + " was not found.");
                }
            }

            // Rewinding the stream lets an overlay be read again from its start on a later open.
            content.Position = 0;
            return content;
        }

        private bool ExistsFile(string path)
        {
            // Paths already registered as includes, overlays among them, count as existing without
            // asking a projector.
            if (IncludeFiles.Contains(path)) { return true; }

            var file = TryOpenFile(path);
            // Fully qualified because the Template property of this class would otherwise hide the
            // change-kind type; the path exists only if the projector reports it as a file.
            var result = file?.Change?.Kind == DORLERIA.Changes.Template.File;

            return result;
        }

        private FileStatus? TryOpenFile(string path)
        {
            // A FileStatus is always returned; when no projector can serve the path, its Projector
            // stays null, and callers check for that.
            var result = new FileStatus();
            var discriminator = new UriDiscriminator(path, WorkingDirectory);

            if (discriminator.IsLocal)
            {
                // Local paths outside the working directory are looked up in the workspace
                // projector, while paths inside it are looked up in the working projector.
                result.FromWorkspace = !discriminator.InWorkingDirectory;

                if (!result.FromWorkspace)
                {
                    var workingproj = WC.Projector;
                    if (null != workingproj)
                    {
                        result.Projector = workingproj;
                        // The working relative path is prefixed, so with RelativePath "docs", the
                        // path "logo.png" is looked up as "docs/logo.png".
                        result.RelativePath = WC.GetProjectorPath(path);
                        result.Change = workingproj.Stats(result.RelativePath);
                    }
                }
                else
                {
                    var wsproj = WorkspaceProjector;
                    if (null != wsproj)
                    {
                        result.Projector = wsproj;
                        // Workspace paths are passed to the workspace projector without any
                        // prefix.
                        result.RelativePath = path;
                        result.Change = wsproj.Stats(path);
                    }
                    else
                    {
                        Warning(condition: true, "W4545-12: workspace unavailable, path "
                                        + path.Quote()
                                        + " could not be resolved."
                                    );
                    }
                }
            }
            else
            {
                // Paths that are not local are rejected outright rather than fetched.
                throw new NotImplementedException("R4957-07: argument " + discriminator.URI.ToString().Quote() + " was not supported.");
            }

            return result;
        }

        private string GetURI(string path) => WC.GetURI(path);







        // FLUENT



        public DORLERIAManifestBuilder WithCollectionURI(string? colluri)
        {
            CollectionURI = colluri;
            // CollectionURI is written for the PrivateFolder, Sharing, Filing, Input and Message
            // kinds, so the template must be rebuilt.
            InvalidateTemplate();
            return this;
        }

        public DORLERIAManifestBuilder WithIncludeFile(string? argument, IncludeDisposition disposition = IncludeDisposition.Unspecified)
        {
            // Null or whitespace arguments are ignored. Other arguments go straight into
            // IncludeFiles, which builds the working context if it is not yet built.
            if (!String.IsNullOrWhiteSpace(argument))
            {
                IncludeFiles.Add(argument, disposition);
            }

            return this;
        }

        public DORLERIAManifestBuilder WithIncludeFiles(IEnumerable<string>? arguments, IncludeDisposition disposition = IncludeDisposition.Unspecified)
        {
            if (null != arguments)
            {
                foreach (var argument in arguments)
                {
                    WithIncludeFile(argument, disposition);
                }
            }

            return this;
        }

        public DORLERIAManifestBuilder WithChangeSet(ChangeSet? cset)
        {
            if (null != cset)
            {
                // Stored for ValidateChangeSet to merge in when it builds the change set.
                _includechangesets.Add(cset);
            }

            return this;
        }

        public DORLERIAManifestBuilder WithLogoURI(string? argument)
        {
            // Unlike the LogoURI setter, this leaves the cached template in place; the value is
            // used on the next rebuild.
            _givenlogouri = argument;
            return this;
        }

        public DORLERIAManifestBuilder WithMainContentURI(string? argument)
        {
            _givenmaincontenturi = argument;
            return this;
        }

        public DORLERIAManifestBuilder WithOverlayFile(string relativepath, byte[] content)
            => WithOverlayFile(relativepath, new MemoryStream(content));

        public DORLERIAManifestBuilder WithOverlayFile(string relativepath, Stream content)
        {
            // A second overlay with the same path replaces the first. The stream itself is kept
            // and returned by later opens, so the caller hands it over here.
            _overlays[relativepath] = new OverlayFile(content);
            IncludeFiles.Add(relativepath, content);
            return this;
        }

        public DORLERIAManifestBuilder WithManifestPropertyText(string name, string value)
        {
            // Blank values remove the property. This method does not invalidate; SetPropertyText
            // below does the same and also rebuilds.
            if (!string.IsNullOrWhiteSpace(value))
            {
                _properties[name] = value;
            }
            else
            {
                _properties.Remove(name);
            }

            return this;
        }

        public DORLERIAManifestBuilder WithPublisher(IRepositoryLocator? publisher)
        {
            if (null != publisher)
            {
                _givenpublishers.Add(publisher);
            }

            return this;
        }

        public DORLERIAManifestBuilder WithPublishers(IEnumerable<IRepositoryLocator>? publishers)
        {
            if (null != publishers)
            {
                _givenpublishers.AddRange(publishers);
            }

            return this;
        }

        public DORLERIAManifestBuilder WithRepositories(IEnumerable<IRepositoryLocator> repositories)
        {
            // Null entries are skipped by WithRepository, but the sequence itself must not be
            // null.
            foreach (var locator in repositories)
            {
                WithRepository(locator);
            }

            return this;
        }

        public DORLERIAManifestBuilder WithRepository(IRepositoryLocator? repository)
        {
            if (null != repository)
            {
                _givenrepositories.Add(repository);
            }

            return this;
        }

        public DORLERIAManifestBuilder WithServices(IEnumerable<ServiceDescriptor>? services)
        {
            if (null != services)
            {
                _givenservices.AddRange(services);
            }

            return this;
        }

        public DORLERIAManifestBuilder WithWorkspace(ICollectionManager? manager)
        {
            // A null manager clears the workspace projector but leaves Collections as it was.
            if (null != manager)
            {
                Collections = manager;
                WorkspaceProjector = new DORLERIAWorkspaceProjector(manager);
            }
            else
            {
                WorkspaceProjector = null;
            }

            return this;
        }

        private HashSet<string> CollectContents()
        {
            var result = new HashSet<string>();

            var mftp = ManifestToPublish;

            // The walk starts from the logo and main-content paths of the published clone; pages
            // linked from them are added by PopulateContent.
            if (mftp.GetPropertyText("LogoURI") is string logopath)
            {
                result.Add(logopath);
            }

            if (mftp.GetPropertyText("MainContentURI") is string mainpath)
            {
                result.Add(mainpath);
            }

            // PopulateContent is a lazy iterator; ToHashSet runs it to completion here, and that
            // run performs its file checks and include registrations.
            result = PopulateContent(result).ToHashSet();
            return result;
        }

        private IEnumerable<string> PopulateContent(HashSet<string> contents)
        {
            // A breadth-first walk in which contents doubles as the visited set. If index.html
            // links to a.html and a.html links back, a.html is queued once and index.html is not
            // queued again.
            var pending = new Queue<string>(contents);

            while (0 < pending.Count)
            {
                var ruri = pending.Dequeue();
                // Lower-cased, so ".HTML" and ".Htm" are treated as HTML; a path with no extension
                // yields "" and is not scanned for links.
                var ext = Path.GetExtension(ruri).ToLower();
                Uri uri;

                if (!Uri.TryCreate(ruri, System.UriKind.RelativeOrAbsolute, out uri))
                {
                    throw new ArgumentException("E4627-03: content argument " + ruri.Quote() + " was not an URI.");
                }

                Trace(condition: true, "R4956-10: @PopulateContent " + uri);

                if (!uri.IsAbsoluteUri)
                {
                    // Every relative reference must resolve to an include or a projector file; a
                    // missing one stops the walk with FileNotFoundException.
                    if (!ExistsFile(ruri))
                    {
                        throw new FileNotFoundException("E4506-08: content file " + ruri.Quote() + " was not found in " + WorkingDirectory.Quote() + ".");
                    }

                    switch (ext)
                    {
                        case ".html":
                        case ".htm":

                            foreach (var luri in PopulateContentHtml(ruri))
                            {
                                if (contents.Add(luri))
                                {
                                    pending.Enqueue(luri);
                                }
                            }
                            break;
                    }

                    // Scanned HTML pages are already registered by WithOverlayFile inside
                    // PopulateContentHtml, so in practice this adds only non-HTML files, with the
                    // Inline disposition.
                    if (!IncludeFiles.Contains(ruri))
                    {
                        IncludeFiles.Add(ruri, IncludeDisposition.Inline);
                    }

                    yield return ruri;
                }
                else
                {
                    // Absolute URIs are neither checked nor yielded; they only produce a warning.
                    Warning(condition: true, "W4627-04: content using absolute " + uri.Scheme.Quote() + " URI allowed:", uri.ToString());
                }
            }
        }

        private IEnumerable<string> PopulateContentHtml(string ruri)
        {
            List<LinkInfo> links;

            using (var stream = OpenFile(ruri))
            {
                var output = new MemoryStream();
                var converter = new PhtmlConverter();

                // TranslateLink rewrites each link while the page is copied, and the rewritten
                // page is kept as an overlay under the same path, so later reads and the change
                // set use the rewritten page.
                links = converter.TranslateLinks(stream, info => TranslateLink(info), output);
                output.Position = 0;
                WithOverlayFile(ruri, output);
            }

            // Only relative links are followed; absolute ones stay in the page as they are.
            var result =
                from e in links where e.IsRelative select e.URI.ToString();

            return result;
        }

        private string? GetFileName(string relativepath)
        {
            // The last segment that PathBuilder parses, so "img/logo.png" gives "logo.png".
            var result = PathBuilder.Parse(relativepath).Last();

            return result;
        }

        private string? TranslateLink(LinkInfo info)
        {
            string result;
            var uri = info.URI;

            if (!uri.IsAbsoluteUri)
            {
                // Flattening a relative link to its file name means a link to "img/logo.png"
                // becomes "logo.png" in the rewritten page.
                result = GetFileName(uri.ToString())!;
            }
            else
            {
                Warning(condition: true, "W4627-12: found absolute URI " + uri.ToString().Quote() + ", allowed.");
                result = uri.ToString();
            }

            return result;
        }

        private IPublicationManifestTemplate CreateTemplate()
        {
            // Defaults to "manifest.xml" when no manifest file is set; an existing file always
            // wins over Kind.
            var file = ManifestFile ?? "manifest.xml";
            IPublicationManifestTemplate result;

            if (ExistsFile(file))
            {
                using (var content = OpenFile(file))
                {
                    // Computing the digest reads the stream, so it is rewound before the XML is
                    // parsed from it.
                    _manifestoriginaldigest = content.ToSHA256();
                    content.Position = 0;

                    result = XmlManifestFactory.Read(content);
                }

                Trace(ShowValidation,
                    "M4507-10: using manifest " + _manifestoriginaldigest.To20String()
                        + " from file " + file.Quote() + ".");
            }
            else if (ManifestKind.Undefined != Kind)
            {
                result = XmlManifestFactory.Create(Kind);

                Trace(ShowValidation, "M4507-10: using newly created template [" + result + "].");
            }
            else
            {
                // With no file and no kind, the error message depends on whether a working
                // projector was set.
                if (WC.Projector != null)
                {
                    throw new ArgumentException(
                            "E4506-03: manifest not does not exist; file " + file.Quote() + " was not found and no manifest-kind was specified."
                        );
                }
                else
                {
                    throw new ArgumentException(
                            "E4512-01: publication directory was not specified."
                        );
                }
            }

            return result;
        }

        // PROPERTIES

        private IPublicationManifestTemplate PopulateTemplate(IPublicationManifestTemplate result)
        {
            switch (result.Template)
            {
                case ManifestKind.User:
                case ManifestKind.Message:
                    // User and Message manifests get a unique time if none was given. The
                    // builder's property is set, not just the template, so later rebuilds keep the
                    // same date.
                    PublicationDate = PublicationDate == default ? UniqueTimeSource.GetUniqueTime() : PublicationDate;
                    break;
            }

            // Defaults come before the per-kind steps, so the per-kind steps can override what the
            // defaults wrote.
            result = PopulateTemplateDefault(result);

            switch (result.Template)
            {
                case ManifestKind.User: result = PopulateUserManifest(result); break;
                case ManifestKind.Repository: result = PopulateRepositoryManifest(result); break;
                case ManifestKind.Publication: result = PopulatePublicationManifest(result); break;
                case ManifestKind.PrivateFolder: result = PopulatePrivateFolder(result); break;

                case ManifestKind.Sharing:
                case ManifestKind.Filing:
                case ManifestKind.Input:
                    result = PopulateSharingManifest(result); break;

                case ManifestKind.Message: result = PopulateMessage(result); break;

                // a participant's notification is published, and looked up, under an identifier
                case ManifestKind.Notification: result = PopulatePublicationIdentifier(result); break;

                // The Workspace case also runs PopulateMainContent, and it runs again below, where
                // it finds MainContentURI already set and skips.
                case ManifestKind.Workspace:
                    result = PopulatePublicationIdentifier(result);
                    result = PopulateMainContent(result);
                    if (Sharing != null)
                    {
                        result.SetPermissions(Sharing.ToACL());
                    }
                    break;
            }

            // Runs for every kind, but IsAutoContentEnabled leaves User manifests without an
            // automatic index.html.
            result = PopulateMainContent(result);
            // Assigning the field directly skips validation and invalidation and records the
            // identifier the template ended with, including one read from the file.
            _publicationidentifier = result.PublicationIdentifier;

            return result;
        }

        private IPublicationManifestTemplate PopulateTemplateDefault(IPublicationManifestTemplate result)
        {
            if (null != DisplayName)
            {
                result.SetPropertyText("DisplayName", DisplayName, append: false);
            }

            if (null != Description)
            {
                result.SetPropertyText("Description", Description, append: false);
            }

            // Reading LogoURI and MainContentURI evaluates their lazy values, which registers
            // those files as includes.
            result.SetPropertyText("LogoURI", LogoURI, append: false);
            result.SetPropertyText("MainContentURI", MainContentURI, append: false);

            result = PopulateKeywords(result);

            if (default != PublicationDate)
            {
                // The "O" format writes the date as round-trip ISO 8601 text.
                result.SetPropertyText("PublicationDate", PublicationDate.ToString("O"), append: false);
            }

            foreach (var anchor in _anchors)
            {
                Trace(Verbose, "M5002-02: including anchor: " + anchor.To20String());
                result.AddAnchor(anchor);
            }

            // Named properties are written after the standard ones, so a DisplayName given through
            // SetPropertyText replaces the DisplayName property.
            foreach (var kvp in _properties)
            {
                result.SetPropertyText(kvp.Key, kvp.Value, append: false);
            }

            //

            if (_givenrepositories.Any())
            {
                result.AddRepositories(from e in _givenrepositories select e.Location);
            }

            // Reading the publisher lazy copies the set at this moment; publishers added later
            // appear only after an invalidation.
            result.SetPublishers(from r in _publishers.Value select r.Location);

            if (EnableComments)
            {
                result.SetPropertyText("EnableComments", "true", append: false);
            }

            result.SetServices(Services);

            //

            switch (result.Template)
            {
                // User and Publication manifests do not get an Author property; all other kinds
                // get one when an author is set.
                case ManifestKind.User:
                case ManifestKind.Publication:
                    break;

                default:

                    if (Author != null)
                    {
                        result.SetPropertyText("Author", Author.UserName, append: false);
                    }
                    break;
            }

            //

            if (null != References)
            {
                foreach (var reference in References)
                {
                    result.AddReference(reference);
                }
            }

            return result;
        }

        private IPublicationManifestTemplate PopulateKeywords(IPublicationManifestTemplate result)
        {
            // Cleared first, so keywords left over from a manifest file are replaced rather than
            // added to.
            result.ClearKeywords();

            var implicitkeywords = new List<ManifestKeyword>();
            // a manifest read from its file keeps its own identifier, and the anchor it gives
            var identifier = PublicationIdentifier ?? result.PublicationIdentifier;
            // Implicit keywords go before the given ones, and the identifier is matched
            // case-sensitively.
            if (default != identifier)
            {
                implicitkeywords.Add(new ManifestKeyword { Text = identifier, IsImplicit = true, IsCaseSensitive = true });
            }

            switch (result.Template)
            {
                case ManifestKind.User:
                    implicitkeywords.AddRange(PublicationOperations.GetUserManifestKeywords(Author).Select(k => new ManifestKeyword { Text = k, IsImplicit = true, IsCaseSensitive = true }));
                    break;
            }

            result.AddKeywords(implicitkeywords.Concat(_keywords));

            return result;
        }

        private IPublicationManifestTemplate PopulateMainContent(IPublicationManifestTemplate result)
        {
            // index.html is picked only for kinds other than User, when no main content is set,
            // when it is not already an include and when it exists.
            if (IsAutoContentEnabled(result)
                && (null == result.GetPropertyText("MainContentURI"))
                && !IncludeFiles.Contains("index.html")
                && ExistsFile("index.html"))
            {
                IncludeFiles.Add("index.html", IncludeDisposition.MainContent);
                result.SetPropertyText("MainContentURI", "index.html");
            }

            return result;
        }

        private bool IsAutoContentEnabled(IPublicationManifestTemplate argument)
        {
            var result = false;

            switch (argument.Template)
            {
                case ManifestKind.User:
                    result = false;
                    break;

                default:
                    result = true;
                    break;
            }

            return result;
        }

        private IPublicationManifestTemplate PopulateUserManifest(IPublicationManifestTemplate result)
        {
            // Check throws when there is no author, which keeps the Author dereferences below from
            // failing with a null reference.
            Check(Author != null, "E5153-02: author required.");

            result.SetPropertyText("UPN", Author.UserName, append: false);
            // User manifests deny both anonymous and public access.
            result.SetPermission("anonymous", PublicationPermission.None);
            result.SetPermission("public", PublicationPermission.None);

            // The certificate chain overlay is always rewritten. A self-signed certificate is
            // added only when no overlay of that name exists, so one supplied earlier is kept.
            if (!Author.IsSelfSigned)
            {
                WithOverlayFile(DORLERIAConfiguration.ManifestCertificateChainFileName, Author.GetEncodedPkcs7());
            }
            else
            {
                if (!_overlays.ContainsKey(DORLERIAConfiguration.ManifestCertificateFileName))
                {
                    WithOverlayFile(DORLERIAConfiguration.ManifestCertificateFileName, Author.GetEncodedCertificate());
                }
            }

            return result;
        }

        private IPublicationManifestTemplate PopulateRepositoryManifest(IPublicationManifestTemplate result)
        {
            var repo = _givenrepositories.TheOneAndOnly();
            var repouri = repo.Location;
            var hostname = UriDiscriminator.GetHostName(repouri);

            // Owner and Location are filled only when absent, so values read from an existing file
            // are kept. Author is not checked here and must be set.
            if (result.GetPropertyText("Owner") == null)
            {
                result.SetPropertyText("Owner", Author.UserName, append: false);
            }

            if (result.GetPropertyText("Location") == null)
            {
                result.SetPropertyText("Location", repouri, append: false);
            }

            result.SetKeywords(new string[] { repouri });

            if (hostname != null)
            {
                result.SetKeywords(new string[] { "quasadex:repository:Host:" + hostname });
            }

            result.SetPermission("anonymous", PublicationPermission.None);
            result.SetPermission("public", PublicationPermission.None);

            // Written only when NetworkLocations has a value.
            if (NetworkLocations is string networklocations)
            {
                result.SetPropertyText("NetworkLocations", networklocations);
            }

            return result;
        }

        private IPublicationManifestTemplate PopulatePublicationManifest(IPublicationManifestTemplate result)
        {
            return PopulatePublicationIdentifier(result);
        }

        private IPublicationManifestTemplate PopulatePrivateFolder(IPublicationManifestTemplate result)
        {
            if (CollectionURI != null)
            {
                result.SetPropertyText("CollectionURI", CollectionURI, append: false);
            }

            return result;
        }

        private IPublicationManifestTemplate PopulateParticipants(IPublicationManifestTemplate result)
        {
            var sp = _givenparticipants;
            if (sp != null)
            {
                // The group supplies both the ACL and the participant list; with no group, only a
                // warning is logged and the template's permissions are left as they are.
                result.SetPermissions(sp.ToACL());
                result.AddParticipants(sp);
            }
            else
            {
                Warning(condition: true, "W4627-10: sharing-group was not specified.");
            }

            return result;
        }

        private IPublicationManifestTemplate PopulateSharingManifest(IPublicationManifestTemplate result)
        {
            result = PopulatePublicationIdentifier(result);
            // CollectionURI is written only when set, replacing what is there.
            if (CollectionURI != null)
            {
                // The identifier is assigned first because the anchor added next is the SHA-256 of
                // the identifier text, which ties the anchor to the identifier.
                result.SetPropertyText("CollectionURI", CollectionURI, append: false);
            }
            result.AddAnchor(result.GetPropertyText("PublicationIdentifier").ToSHA256());

            result = PopulateParticipants(result);

            return result;
        }

        private string CreatePublicationIdentifier(ManifestKind template)
        {
            string result;

            switch (template)
            {
                case ManifestKind.User:
                    // User manifests are identified by the author's user name; every other kind
                    // gets an identifier generated for its kind.
                    result = Author.UserName;
                    break;

                default:
                    result = PublicationOperations.CreatePublicationIdentifier(template);
                    break;
            }

            Trace(condition: true, "M5160-01: publication identifier " + result.Quote() + " assigned.");
            return result;
        }

        private IPublicationManifestTemplate PopulatePublicationIdentifier(IPublicationManifestTemplate result)
        {
            string? identifier = null;

            // With no identifier in the template, the builder's identifier is used, or a new one
            // is created. When the file has "A" and the builder has "B", "B" is written; when they
            // are equal, nothing changes.
            if (null == result.PublicationIdentifier)
            {
                identifier = PublicationIdentifier ?? CreatePublicationIdentifier(result.Template);
            }
            else
            {
                if (null != PublicationIdentifier && result.PublicationIdentifier != PublicationIdentifier)
                {
                    identifier = PublicationIdentifier;
                }
            }

            if (null != identifier)
            {
                result.SetPropertyText("PublicationIdentifier", identifier, append: false);
                // This goes through SetPublicationIdentifier, which validates the value and, when
                // it changed, replaces the template lazies while this build is still running. The
                // next read of Template then builds again with the identifier set.
                PublicationIdentifier = identifier;
            }

            return result;
        }

        private SharingGroup ValidateSharingGroup(SharingGroup argument)
        {
            // Built-in group names only produce a warning; the group is returned as it was given.
            if (argument.Participants.Any(p => UserNameValidator.IsBuiltInGroupName(p.UserName)))
            {
                Warning(condition: true, "E4963-02: sharing group contain built-in groups.");
            }

            return argument;
        }

        private IPublicationManifestTemplate PopulateMessageAttachments(IPublicationManifestTemplate result)
        {
            // Each include file becomes one Attachment reference whose identifier is the file's
            // name.
            foreach (var f in IncludeFiles.Files)
            {
                var reference = new PublicationReference
                {
                    Relation = "Attachment",
                    PublicationIdentifier = f.Name,
                };

                result.AddReference(reference);
            }

            return result;
        }

        private IPublicationManifestTemplate PopulateMessage(IPublicationManifestTemplate result)
        {
            var contacts = new OrderedSet<string>();
            // Evaluated for the warnings ValidateSharingGroup logs; PopulateParticipants then
            // reads the given group itself.
            var sp = _givenparticipants != null ? ValidateSharingGroup(_givenparticipants) : null;

            //

            result = PopulatePublicationIdentifier(result);

            // Written when set, together with MessageIntent below, after the identifier is
            // assigned.
            if (CollectionURI != null)
            {
                result.SetPropertyText("CollectionURI", CollectionURI);
            }

            if (MessageIntent != null)
            {
                result.SetPropertyText("MessageIntent", MessageIntent);
            }

            result = PopulateParticipants(result);
            result = PopulateMessageAttachments(result);

            Trace(Verbose, "U4511-12: message publish using keywords "
                            + contacts.Select(k => k.Quote()).ToSeparatorList()
                            + ":", result.ToDebugString());

            return result;
        }

        PublicationACL IPublicationSource.AccessControl => Template.AccessControl;

        IEnumerable<byte[]> IPublicationSource.Anchors => Template.Anchors;

        bool IPublicationSource.HasCollectionSecurity => Template.Template.HasCollectionSecurity();

        public void SetPublications(IEnumerable<PublicationResult> existing)
        {
            // Copied into an array, so a later change to the source sequence does not affect it;
            // each call replaces the previous set.
            _existingpublications = existing.ToArray();
        }

        public IEnumerable<PublicationResult> GetNotifications(SharingParticipant sp)
        {
            return Template.GetNotifications(sp);
        }

        void IPublicationSource.ReportPublication(PublicationResultCollection result, SharingParticipant sp)
        {
            // The results are stored on the current template object, and any invalidation replaces
            // that object.
            Template.SetPublications(result.Results, sp);
        }

        /// <summary>
        /// Blank values remove the property; either way the template is rebuilt, unlike with
        /// WithManifestPropertyText.
        /// </summary>
        public void SetPropertyText(string propname, string? textvalue)
        {
            if (!string.IsNullOrWhiteSpace(textvalue))
            {
                _properties[propname] = textvalue;
            }
            else
            {
                _properties.Remove(propname);
            }

            InvalidateTemplate();
        }

        public void AddKeywords(IEnumerable<ManifestKeyword>? keywords, bool replace = false)
        {
            var dirty = false;

            // replace clears the keywords and forces a rebuild even when no keywords are given.
            if (replace)
            {
                _keywords.Clear();
                dirty = true;
            }

            if (keywords?.Any() ?? false)
            {
                foreach (var argument in keywords)
                {
                    // A rebuild happens only if the list reports that at least one keyword was
                    // added; adding keywords that are already present leaves the template cached.
                    if (_keywords.Add(argument))
                    {
                        dirty = true;
                    }
                }
            }

            if (dirty)
            {
                InvalidateTemplate();
            }
        }

        public void AddKeywords(IEnumerable<string>? kwlist, bool replace = false)
        {
            if (kwlist != null)
            {
                // Plain strings become keywords with default flags, unlike the implicit keywords,
                // which are case-sensitive.
                AddKeywords(kwlist.Select(k => new ManifestKeyword { Text = k }), replace);
            }
        }

        public void SetKeywords(IEnumerable<string> slist)
        {
            // The clear happens here directly, and AddKeywords decides afterwards whether the
            // template is invalidated.
            _keywords.Clear();
            AddKeywords(slist.Select(s => new ManifestKeyword { Text = s }), false);
        }

        public void SetKeyword(string? keyword)
        {
            // A blank keyword is ignored; otherwise it replaces every given keyword.
            if (!String.IsNullOrWhiteSpace(keyword))
            {
                SetKeywords(new[] { keyword });
            }
        }

        public void SetKeyword(byte[] anchor)
        {
            // Despite the name, this adds an anchor, not a keyword; anchors with equal bytes are
            // stored once.
            _anchors.Add(anchor);
            InvalidateTemplate();
        }

        public void Validate()
        {
            Template.ValidateSchema();

            // The verbose dump reads ChangeSet, which builds the full change set and content walk.
            if (Verbose)
            {
                Log.CreateDebug()
                    .WithHeader("M4506-11: DORLERIA manifest " + Template.Template + " " + Template.PublicationIdentifier.Quote() + " validated:")
                    .WithData(Template.ToDebugString())
                    .WithData(ChangeSet.ToDebugString())
                    .WithFormattedData(Template.Anchors)
                    .Submit();
            }
        }

        public bool Save()
        {
            bool result = false;

            // Saving needs a working projector; with none, it fails before anything is built.
            if (WC.Projector == null) { throw new InvalidOperationException("E4514-03: working context unavailable."); }

            //

            var source = BuildFutureChangeSet();
            // Reads only the part of the projector under the working relative path, the same scope
            // in which the change set was built.
            var target = Projector!.IO.Read(new ReadOptions(WC.RelativePath));
            var ns = new NamespaceComparer();
            // Entries of kind Change are filtered out together with their children, then the rest
            // is given the working relative path as a prefix, so paths relative to the scope
            // become projector paths before writing.
            var difference = ns.Difference(target, source);

            //

            difference = difference.Filter(f => f.Change.Kind != DORLERIA.Changes.Template.Change, noChildren: false);
            difference = difference.PrependPath(PathBuilder.Parse(WC.RelativePath), DORLERIA.Changes.Template.All);
            difference = Projector!.IO.Write(difference);
            // The manifest content was pinned so that its stream stays open until Write has read
            // it; it is unpinned only after the write.
            foreach (var manifest in source.Elements.Select(e => e.Content).OfType<AdHocStreamContent>())
                manifest.UnPin(this);

            Trace(Verbose, "M4966-11: manifest delta applied:", difference.ToDebugString());

            return result;
        }






        // HELPERS



        private Func<string, bool>? SelectPropertyFilter()
        {
            Func<string, bool>? result = null;

            // Every kind takes the default branch, so they all use the same filter.
            switch (Template.Template)
            {
                default: result = DefaultPropertyFilter; break;
            }

            return result;
        }

        private bool DefaultPropertyFilter(string argument)
        {
            var result = true;

            switch (argument)
            {
                case "AccessControl":
                case "Publications":
                    result = false;
                    break;
            }

            return result;
        }

        private static string? GeneratePublicationIdentifier()
        {
            // Sixteen bytes from a cryptographic random generator are encoded as base32 after the
            // fixed prefix.
            var buffer = new byte[16];
            var secure = RandomNumberGenerator.Create();

            secure.GetBytes(buffer);

            var result = "quasadex:publication:" + buffer.ToBase32();

            return result;
        }

        private string GetWorkingDirectory() => WC.GetURI();

        private void SetProjector(IFileSystemProjector? value)
        {
            // A new projector resets everything, include files included.
            _givenprojector = value;
            Invalidate();
        }

        private void SetWorkingDirectory(string? value)
        {
            _givenworkingdirectory = value;
            Invalidate();
        }

        private bool GetIsPublicationRequired()
        {
            var result = false;

            // PrivateFolder is the only kind for which no publication is required.
            switch (Template.Template)
            {
                case ManifestKind.PrivateFolder: result = false; break;
                default: result = true; break;
            }

            return result;
        }

        private ChangeSet BuildFutureChangeSet()
        {
            var result = ChangeSetFactory.CreateChangeSet();

            //

            var memstream = new MemoryStream();
            // The unfiltered template is serialized, so AccessControl and Publications, which the
            // published clone omits, are kept in the saved file; it is always written as
            // "manifest.xml".
            ManifestToCapture.Save(memstream);
            memstream.Position = 0;
            // Pinned until Save has written it: the content closes its stream once its digest is
            // read and no reader is left, before the writer reads it.
            var manifest = new AdHocStreamContent(memstream);
            manifest.Pin(this);
            result.AddElement(ChangeSetFactory.File("manifest.xml", manifest));

            //

            foreach (var f in IncludeFiles.Files)
            {
                if (f is ProjectorIncludeFile pf)
                {
                    // Includes served by the working projector are skipped because they already
                    // exist there; only includes from other projectors are copied in, and each
                    // must be visible to the user.
                    if (pf.Projector != Projector)
                    {
                        var c = pf.Element;

                        if (c.IsUserVisible())
                        {
                            result.AddElement(c);
                        }
                        else
                        {
                            throw new FileNotFoundException("E4966-10: projector include " + pf.URI.Quote() + " was not found.");
                        }
                    }
                }
                else if (f is StaticIncludeFile sf)
                {
                    // Static includes, such as overlays, are always added; include types other
                    // than these two are not written.
                    result.AddElement(sf.Element);
                }
            }

            //

            return result;
        }

        private void SetPublicationIdentifier(string? value)
        {
            // Null is accepted and clears the identifier; a non-null value must pass the
            // identifier check first.
            if (null != value)
            {
                if (!PublicationOperations.IsValidPublicationIdentifier(value))
                {
                    throw new ArgumentException("E5105-01: malformed publication-identifier.");
                }
            }

            // Only a real change rebuilds the template, which keeps the assignment made inside
            // PopulatePublicationIdentifier from looping.
            if (_publicationidentifier != value)
            {
                _publicationidentifier = value;
                InvalidateTemplate();
            }
        }

        // SUB-OBJECTS

        protected class WorkingContext
        {
            /// <summary>
            /// A null projector means no working location. A null RelativePath means the projector
            /// root.
            /// </summary>
            public IFileSystemProjector? Projector;
            public string? RelativePath;

            public bool IsAvailable => Projector != null;

            public string? GetProjectorPath(string filename)
            {
                string result;

                // With RelativePath "docs", "a.html" becomes "docs/a.html"; with no relative path,
                // the file name is returned unchanged.
                if (RelativePath != null) { result = RelativePath + "/" + filename; }
                else { result = filename; }

                return result;
            }

            public string? GetURI(string? filename = null)
            {
                string? result;

                if (IsAvailable)
                {
                    result = Projector!.URI;
                    if (RelativePath is not null) { result = result + "/" + RelativePath; }
                    if (filename is not null) { result = result + "/" + filename; }
                }
                else
                {
                    result = null;
                }

                return result;
            }
        }

        /// <summary>
        /// Holds the replacement stream for a path served from memory instead of from a projector.
        /// </summary>
        private class OverlayFile
        {
            public OverlayFile(Stream content)
            {
                this.Content = content;
            }

            public Stream Content;
        }

        /// <summary>
        /// Where a path was resolved: the projector, the path inside it, the reported change, and
        /// whether it came from the workspace; Exists is true only for a change the user can see.
        /// </summary>
        private class FileStatus
        {
            public IFileSystemProjector? Projector;
            public string? RelativePath;
            public Change? Change;
            public bool FromWorkspace;

            public bool Exists => Change?.IsUserVisible() ?? false;
        }
    }
}
