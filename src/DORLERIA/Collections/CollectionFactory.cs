namespace DORLERIA.Collections
{
    using System;
    using System.IO;
    using System.Reflection;
    using Common;
    using DORLERIA.Collections.Abstract;
    using DORLERIA.FileSystems;
    using DORLERIA.Collections.Entries;
    using DORLERIA.Configuration;
    using DORLERIA.Collections.Data;

    /// <summary>
    /// Collection entry factory.
    /// <see cref="CollectionEntry"/>.
    /// </summary>
    internal class CollectionFactory
    {
        #region Management: Constructors

        protected ICollectionFactoryParameters Parameters
        {
            get;
        }

        /// <summary>
        /// Create collection factory.
        /// </summary>
        /// <param name="parameters">Factory parameters.</param>
        public CollectionFactory(ICollectionFactoryParameters parameters)
        {
            Parameters = parameters;
        }

        #endregion

        #region Diagnostics

        /// <summary>
        /// Gets trace flag.
        /// </summary>
        protected bool Verbose { get => ClassTrace.IsTraceEnabled(typeof(CollectionFactory)); }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString() => this.GetType().Name;
        
        /// <summary>
        /// Trace message.
        /// </summary>
        /// <param name="condition">Trace condition.</param>
        /// <param name="severity">Trace severity.</param>
        /// <param name="message">Messages.</param>
        /// <param name="data">Optional objects.</param>
        protected void Trace(bool condition, 
            LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                Log
                    .Create(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        /// <summary>
        /// Check this instance.
        /// </summary>
        /// <param name="condition">Check condition.</param>
        /// <param name="message">Optional check message.</param>
        protected void Check(bool condition, string message = null)
        {
            if (condition == false)
            {
                throw new ApplicationException(message ?? "M4339-11: collection factory check.");
            }
        }

        #endregion

        #region Public API

        /// <summary>
        /// Create collection entry from specified URI.
        /// </summary>
        /// <param name="presenter">Parent collection presenter.</param>
        /// <param name="uri">Target collection URI.</param>
        /// <returns>Returns created collection entry.</returns>
        public CollectionEntry CreateCollectionEntry(ICollectionPresenter presenter, Uri uri)
        {
            CollectionEntry entry;

            // Scheme matching ignores case, so "FILE" and "Project" select the same branches as
            // their lower-case forms.
            switch (uri.Scheme.ToLower())
            {
                case "file":
                case "project":
                    entry = CreateLocalCollectionEntry(presenter, uri);
                    break;
                // http and https always throw here, so a caller passing a web address gets
                // NotSupportedException before any entry or trace is produced.
                case "http":
                case "https":
                    throw new NotSupportedException("U4338-07: TODO: bind to http URI!");                   
                case "resource":
                case "res4476":
                    entry = CreateResourceCollectionEntry(presenter, uri);
                    break;
                case "dorleria":
                    entry = CreateSpecificCollectionEntry(presenter, uri);
                    break;
                // Any unrecognised scheme falls through to the default entry, which keeps the
                // whole URI string instead of a parsed path.
                default:
                    entry = new DefaultCollectionEntry(presenter, uri.ToString());
                    break;
            }

            // The trace runs only after a successful switch; a thrown branch leaves no "created"
            // message.
            Trace(Verbose, LogSeverity.Trace,
                "M4339-10: collection " + uri.ToString().Quote() + 
                " => [" + $"{entry}" + "] created.");
            return entry;
        } // public CollectionEntry CreateCollectionEntry(...Uri uri)

        /// <summary>
        /// Create file system projector from specified URI.
        /// </summary>
        /// <param name="entry">Collection entry.</param>
        /// <returns>Returns created file system.</returns>
        public IFileSystemProjector CreateFileSystem(CollectionEntry entry)
        {
            IFileSystemProjector fs;

            // Only "file" and "project" get local projectors; every other scheme, including
            // resource and dorleria ones, is routed to the default database-backed file system.
            switch (entry.URI.Scheme.ToLower())
            {
                case "file":
                    fs = CreateLocalFileSystemProjector(entry.URI);
                    break;
                case "http":
                case "https":
                    throw new NotSupportedException("U4338-07: TODO: bind to http URI!");                    
                case "project":
                    fs = CreateProjectFileSystemProjector(entry.URI);
                    break;
                default:
                    fs = CreateDefaultFileSystem(entry);
                    break;
            }

            return fs;
        } // public IFileSystemProjector CreateFileSystem(...CollectionEntry entry)

        #endregion

        #region Internals: Specific URI.

        /// <summary>
        /// Create specific collection entry.
        /// </summary>
        /// <param name="presenter">Parent collection presenter.</param>
        /// <param name="uri">Specific URI.</param>
        /// <returns>Returns created collection entry.</returns>
        private CollectionEntry CreateSpecificCollectionEntry(ICollectionPresenter presenter, Uri uri)
        {
            CollectionEntry entry;

            // The full URI string is matched exactly, so any suffix, query or case difference
            // lands in the default branch and throws.
            switch (uri.ToString())
            {
                case "dorleria:builtin:publication-cache":
                    entry = new PublicationCacheCollectionEntry(presenter, uri.ToString());
                    break;
                case "dorleria:builtin:user-interface":
                    entry = new ResourceAssemblyCollectionEntry(presenter, uri.ToString());
                    break;
                default:
                    throw new NotSupportedException("E4543-12: specific URI " + 
                        uri.ToString().Quote() + " was not suported.");
            }

            return entry;
        } // private CollectionEntry CreateSpecificCollectionEntry(...Uri uri)

        #endregion

        #region Internals: Local file system

        /// <summary>
        /// Create local file system.
        /// </summary>
        /// <param name="uri">Target file system URI.</param>
        /// <returns>Returns created local file system.</returns>
        private IFileSystemProjector CreateLocalFileSystemProjector(Uri uri)
        {
            var fs = new LocalFileSystemProjector(uri.LocalPath);
            // Stats is called only for its side effect; if the local path cannot be read the
            // failure surfaces here, at creation, rather than at first use.
            var state = fs.Stats(string.Empty);
            return fs;
        } // private IFileSystemProjector CreateLocalFileSystemProjector(...Uri uri)

        /// <summary>
        /// Create project file system projector.
        /// </summary>
        /// <param name="uri">Project file system relative URI.</param>
        /// <returns>Returns created file system projector.</returns>
        private IFileSystemProjector CreateProjectFileSystemProjector(Uri uri)
        {
            // The path is resolved by TranslateProjectPath against the configured project
            // directory, the same way the collection entry was resolved.
            var path = TranslateProjectPath(uri).LocalPath;

            return CreateLocalFileSystemProjector(new Uri(path));
        } // private IFileSystemProjector CreateProjectFileSystemProjector(...Uri uri)

        /// <summary>
        /// Create default file system projector.
        /// </summary>
        /// <param name="entry">Collection entry.</param>
        /// <returns>Returns DORLERIA file system projector.</returns>
        private IFileSystemProjector CreateDefaultFileSystem(CollectionEntry entry)
        {
            string localpath = null;
            var fs = new DORLERIA4260FileSystem(
                entry.Security, entry.Collections, entry.UseAggregation);

            fs.CollectionName = entry.FileName;

            // Schema installation is left enabled only for the inventory collection; all other
            // collections mount without installing it.
            if (entry.IsInventory == false)
            {
                fs.Options |= DORLERIA4260Options.DisableSchemaInstallation;
            }

            // A mount that names no connection string (a persistent mount the inventory restores)
            // takes the workspace's.
            string connectionString =
                entry.Parameters.ConnectionString ?? (entry.Collections as DORLERIAWorkspace)?.DefaultConnectionString;

            // A connection string takes precedence; when one is set, localpath stays null and no
            // container file is looked up.
            if (connectionString != null)
            {
                fs.ConnectionString = connectionString;
            }
            else
            {
                // The container file is taken from the first non-null source: explicit parameter,
                // then the factory's default directory, then the configuration default.
                localpath
                    = entry.Parameters.ContainerFile
                    ?? GetCollectionContainerFile(entry.CollectionURI, entry.UserName)
                    ?? DORLERIAConfiguration.GetDefaultContainerFile(entry.CollectionURI, entry.UserName);
            }
            
            // Backslashes are turned into forward slashes so the reported container path has one
            // form on every platform, e.g. "C:\\data\\c.db" becomes "C:/data/c.db".
            entry.CachingStatus = new Data.CollectionCachingStatus
            {
                ConnectionString = fs.ConnectionString,
                ContainerFile = (localpath == null) ? null : localpath.Replace("\\", "/")
            };
            
            // Mount runs after the caching status is recorded, so the status is set even when
            // mounting throws.
            fs.Mount(entry.CollectionURI, null, localpath);

            return fs;

        } // private IFileSystemProjector CreateDefaultFileSystem(..CollectionEntry entry)

        /// <summary>
        /// Returns null when no default container directory is configured, which lets the caller
        /// fall back to the configuration default.
        /// </summary>
        private string GetCollectionContainerFile(string colluri, string username)
        {
            string filename;
            var dirname = Parameters?.DefaultContainerDirectory;

            if (dirname != null)
            {
                var relphys = DORLERIAConfiguration.GetCollectionContainerFileName(colluri, username);
                filename = Path.Combine(dirname, relphys);
            }
            else
            {
                filename = null;
            }

            return filename;

        } // private string GetCollectionContainerFile(...)

        #endregion

        #region Internals: Local and Project collection entries

        /// <summary>
        /// Get project directory from configuration.
        /// </summary>
        /// <returns>Returns project directory or throws.</returns>
        private string GetProjectDirectory() => 
            DORLERIAConfiguration.ProjectDirectory ?? throw new NotSupportedException("E4577-10: project-directory is not configured.");

        /// <summary>
        /// Translate project path into absolute path.
        /// </summary>
        /// <param name="uri">Project file component.</param>
        /// <returns>Returns URI of local file-system component.</returns>
        private Uri TranslateProjectPath(Uri uri)
        {
            string path;

            // The scheme test is case-sensitive, unlike the lowercased switch in
            // CreateCollectionEntry.
            if (uri.Scheme == "project")
            {
                path = Path.Combine(GetProjectDirectory(), uri.LocalPath);
            }
            else if (uri.IsAbsoluteUri == false)
            {
                path = Path.Combine(GetProjectDirectory(), uri.Segments.ToSeparatorList(""));
            }
            else
            {
                path = uri.LocalPath;
            }

            Trace(Verbose, LogSeverity.Notice, 
                "W4476-06: using local item " + path.Quote() + ".");

            // The result is always rebuilt as an absolute file URI so the caller can require the
            // "file" scheme.
            return new Uri(path);
        } // private Uri TranslateProjectPath(Uri uri)

        /// <summary>
        /// Create local collection entry.
        /// </summary>
        /// <param name="presenter">Parent collection presenter.</param>
        /// <param name="colluri">Target URI.</param>
        /// <returns>Returns created local collection entry.</returns>
        private CollectionEntry CreateLocalCollectionEntry(ICollectionPresenter presenter, Uri colluri)
        {
            var uri = TranslateProjectPath(colluri);
            // Guards that translation produced a file URI; anything else fails with the generic
            // factory check message.
            Check(uri.Scheme == "file");

            CollectionEntry entry;
            var localpath = uri.LocalPath;
            var ext = Path.GetExtension(localpath);
            var uristr = uri.ToString();

            // A directory takes precedence over a file of the same path; a path that matches
            // neither throws FileNotFoundException.
            if (Directory.Exists(localpath))
            {
                // The original colluri, not the translated one, is kept on the entry so its
                // address stays in the caller's form.
                entry = new LocalCollectionEntry(presenter, colluri, localpath);
            }
            else if (File.Exists(localpath))
            {
                // Only ".zip", matched in any case, is opened as an archive; every other existing
                // file becomes a single-file entry.
                switch (ext.ToLower())
                {
                    case ".zip":
                        entry = new ZipFileCollectionEntry(
                            presenter, colluri, localpath, null);
                        break;
                    default:
                        entry = new SingleFileCollectionEntry(
                            presenter, colluri, localpath);
                        break;
                }
            }
            else
            {
                throw new FileNotFoundException("E4339-12: local object " +
                    localpath.Quote() + " was not found.");
            }

            return entry;
        } // private CollectionEntry CreateLocalCollectionEntry(...Uri uri)

        #endregion

        #region Internals: Resource entries.

        /// <summary>
        /// Create DORLERIA resource collection entry.
        /// </summary>
        /// <param name="presenter">Parent collection presenter.</param>
        /// <param name="uri">Target URI.</param>
        /// <returns>Returns created resource collection entry.</returns>
        private CollectionEntry CreateResourceCollectionEntry(ICollectionPresenter presenter, Uri uri)
        {
            string[] part;
            string relpath;
            string ext;
            Assembly asm;
            Stream raw;

            // The URI is split on every colon: "scheme:path" uses the default assembly,
            // "scheme:assembly:path" loads the named one, and any other count is rejected.
            var fullpath = uri.ToString();
            part = fullpath.Split(
                new[] { ':' });

            // Tracks whether ownership of the resource stream passed to the created entry, so the
            // finally block knows whether to dispose it.
            bool lostream = false;

            switch (part.Length)
            {
                case 2:
                    asm = DORLERIAConfiguration.DefaultResourceAssembly
                        ?? Assembly.GetEntryAssembly();
                    relpath = part[1];
                    break;
                case 3:
                    asm = Assembly.Load(part[1]);
                    relpath = part[2];
                    break;
                default:
                    throw new ArgumentException("E4476-17: DORLERIA resource resource URI was malformed.");
            }

            ext = Path.GetExtension(relpath);

            raw = global::Common.AssemblyExtensions.GetResourceStream(asm, relpath);

            try
            {
                CollectionEntry entry;
                // The extension comparison here is case-sensitive, unlike the local-file branch,
                // so ".ZIP" is not supported.
                switch (ext)
                {
                    case ".zip":
                        entry = new ZipFileCollectionEntry(
                            presenter, uri, fullpath, raw);
                        // The zip entry now owns the stream; it must not be disposed below.
                        lostream = true;
                        break;
                    default:
                        throw new NotSupportedException("R4476-18: resource " +
                            fullpath.Quote() + " presentation not supported.");
                }

                return entry;
            }
            finally
            {
                // The stream is disposed on every path that did not hand it over, including the
                // unsupported-extension throw.
                if (lostream == false)
                {
                    raw.Dispose();
                }
            }
        } // private CollectionEntry CreateResourceCollectionEntry(...Uri uri)

        #endregion

    } // class CollectionFactory
} // namespace DORLERIA.Collections
