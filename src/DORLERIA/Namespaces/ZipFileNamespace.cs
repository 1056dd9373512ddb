/*
 * Exposes a ZIP archive as a read-only namespace. The source is either an absolute file URI string
 * or a stream, and the archive is opened lazily the first time it is used after Source is set.
 * Read turns the entry names under a requested path into a change tree, limited by depth. It
 * optionally adds a node for the path itself. Each file entry gets one cached ZipFileContent,
 * whose bytes are later pulled through ReadContent under the same lock. Write always throws.
 */
using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.Interfaces;
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using static Common.Stateful.StatefulObject;

namespace DORLERIA.Namespaces
{
    public class ZipFileNamespace : Common.Stateful.StatefulObject, INamespaceIO
    {
        /// <summary>
        /// Holds the value exactly as assigned; it is only interpreted when the archive is first
        /// accessed.
        /// </summary>
        private object _originalsource;

        protected class SourceSetEvent : WaitableEventBase
        {
            public object Argument { get; }

            public SourceSetEvent(object argument)
            {
                Argument = argument;
            }
        }

        /// <summary>
        /// Serializes source replacement, the tree-building in Read, and entry decompression in
        /// ReadContent, so these never interleave on the shared archive.
        /// </summary>
        private object SyncRoot { get; }

        public object Source
        {
            get => _originalsource;
            set
            {
                lock (SyncRoot)
                {
                    _originalsource = value;
                    this.InvalidateArchive();
                }
            }
        }

        private Lazy<ZipArchive> _archive;

        /// <summary>
        /// Keyed by entry object, so repeated reads over the same opened archive hand back the same
        /// content object for an entry.
        /// </summary>
        private readonly Dictionary<ZipArchiveEntry, ZipFileContent> _contentmap;

        /// <summary>
        /// The first access runs ValidateArchive. Lazy in this mode caches a thrown exception, so a
        /// bad source keeps failing on every access until Source is assigned again.
        /// </summary>
        protected ZipArchive Archive => this._archive.Value;

        // --

        public ZipFileNamespace()
        {
            SyncRoot = new object();
            _contentmap = new Dictionary<ZipArchiveEntry, ZipFileContent>();
            this.InvalidateArchive();
        }

        // --

        protected bool Verbose => ClassTrace.IsTraceEnabled(this.GetType());

        /// <summary>
        /// On a null message the warning uses a default text, while the thrown exception is built
        /// with the null message.
        /// </summary>
        private void Check(bool condition, string message)
        {
            if (!condition)
            {
                this.Warning(true, message ?? "W4476-01: ZIP namespace CHECK failed.");
                throw new System.ApplicationException(message);
            }
        }

        // -- CONTEXT

        private void InvalidateArchive()
        {
            this._archive = new Lazy<ZipArchive>(this.ValidateArchive);
        }

        /// <summary>
        /// A string must parse as an absolute URI with the "file" scheme; the scheme test is
        /// case-insensitive through ToLower. A string that does not parse gives ArgumentException,
        /// and other schemes give NotSupportedException. A stream is wrapped directly, a null
        /// source gives ArgumentException, and any other type gives NotSupportedException.
        /// </summary>
        private ZipArchive ValidateArchive()
        {
            ZipArchive context;

            if (this.Source is string s1)
            {
                if (Uri.TryCreate(s1, UriKind.Absolute, out var uri))
                {
                    switch (uri.Scheme.ToLower())
                    {
                        /* Allowed: */
                        case "file":
                            context = this.OpenZipFile(uri.LocalPath);
                            break;
                        default:
                            throw new System.NotSupportedException($"E4476-08: ZIP source URI scheme {uri.Scheme.Quote()} was not supported.");
                    }
                }
                else
                {
                    throw new System.ArgumentException("E4476-09: ZIP source URI was malformed.");
                }
            }
            else if (this.Source is Stream s2)
            {
                // This constructor does not leave the stream open, so the archive takes ownership
                // of the caller's stream.
                context = new ZipArchive(s2, ZipArchiveMode.Read);
            }
            else if (this.Source is null)
            {
                throw new ArgumentException($"E4475-10: archive source required.");
            }
            else
            {
                throw new NotSupportedException($"E4475-11: argument source [{this.Source}] was not supported.");
            }

            return context;
        }

        private ZipArchive OpenZipFile(string localpath)
        {
            var fs = File.OpenRead(localpath);
            // The archive owns fs and closes it when the archive is disposed.
            var archive = new ZipArchive(fs, ZipArchiveMode.Read, leaveOpen: false);
            return archive;
        }

        // -- READ

        public ChangeSet Read(ReadOptions query = null)
        {
            var cset = ChangeSetFactory.CreateChangeSet();

            // A null query is read with default options.
            query = query ?? new ReadOptions();

            // --

            int depth = query.MaximumDepth ?? int.MaxValue;
            // A missing MaximumDepth means unlimited, and zero or negative values become 1. For
            // example, a MaximumDepth of 0 still returns the direct children.
            depth = depth < 1 ? 1 : depth;

            // A null path means the archive root.
            var path = query.Path ?? new string[0];

            var prefix = path.ToPath();

            var container = (IChangeContainer)cset;

            // --

            lock (SyncRoot)
            {
                // The node added for the requested path becomes the container, so the children
                // found below nest under it. If the path matches neither a directory entry nor a
                // file entry, the children go directly into the change set.
                if (query.IncludeSelf)
                {
                    // Check for root
                    if (path.Length == 0)
                    {
                        // The root is represented by a "$" node built from Template.Any.
                        var change = ChangeSetFactory.Any("$", Template.Any);
                        container.AddElement(change);
                        container = change;
                    }
                    else
                    {
                        // Check for directory (ensure trailing slash)
                        var directory = this.Archive.GetEntry(prefix + "/");
                        if (directory != null)
                        {
                            var change = ChangeSetFactory.Directory(path.Last());
                            container.AddElement(change);
                            container = change;
                        }
                        // Check for plain file
                        else
                        {
                            var file = this.Archive.GetEntry(prefix);
                            if (file != null)
                            {
                                var change = this.CreateChangeFromEntry(file);
                                container.AddElement(change);
                                container = change;
                            }
                        }
                    }
                }

                // --

                var tree = new Tree<ZipArchiveEntry>();

                // Filters by string prefix. The root prefix is empty and matches every entry; any
                // other gets a trailing slash, so only entries inside the directory match, not
                // siblings such as "a/bc". The strict length test leaves out the prefix entry itself.
                var filter = path.Length == 0 || prefix.EndsWith("/") ? prefix : prefix + "/";
                // Enumerated lazily by the loop below, still inside the lock.
                var candidates = this.Archive
                    .Entries
                    .Where(e => IsPrefixOf(filter, e.FullName));

                foreach (var entry in candidates)
                {
                    // Drops the requested path's segments, so location and the depth limit count
                    // from the requested path.
                    var location = PathBuilder.Parse(entry.FullName)
                        .Skip(path.Length)
                        .ToArray();

                    // With depth 1, only entries whose remaining location is a single segment are
                    // kept.
                    if (location.Length > depth)
                        continue;

                    tree.Set(location, entry);
                }

                // Starts from the tree root, given as an empty path, and walks it recursively.
                ContainerFromTree(container, tree, Array.Empty<string>());
            }

            // --

            this.Trace(Verbose, $"M4476-11: @Read {path.ToRootedPath().Quote()} ({(1000 < depth ? "infinity" : depth.ToString())}):",
                query.ToDebugString(),
                cset.ToDebugString()
                );

            return cset;
        }

        // -- WRITE

        public ChangeSet Write(ChangeSet cset, WriteOptions options = null)
        {
            // Always throws, so this namespace is read-only.
            throw new NotSupportedException($"E4475-12: archive writing is not supported.");
        }

        // -- INTERNAL

        internal void ReadContent(Stream destination, ZipArchiveEntry entry)
        {
            // Just fence of parallel access
            lock (SyncRoot)
            {
                // Copies the whole decompressed entry into destination.
                using (var sourceStream = entry.Open())
                {
                    sourceStream.CopyTo(destination);
                }
            }
        }

        /// <summary>
        /// A ZIP directory entry has an empty Name, because its full name ends in "/". A null value
        /// also yields true, so ContainerFromTree builds a directory for it.
        /// </summary>
        private bool IsContainer(ZipArchiveEntry entry) => string.IsNullOrEmpty(entry?.Name);

        private bool IsPrefixOf(string prefix, string argument)
        {
            return argument.StartsWith(prefix) && prefix.Length < argument.Length;
        }

        /// <summary>
        /// Returns the content object for the provided ZIP entry.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        private ZipFileContent GetContentForEntry(ZipArchiveEntry entry)
        {
            // Rejects directory entries and null, which would otherwise be cached as file content.
            Check(!this.IsContainer(entry), "E4476-02: file entry required.");

            ZipFileContent result;

            // The lookup and the insert happen under one lock, so concurrent callers get the same
            // instance for an entry.
            lock (_contentmap)
            {
                if (!_contentmap.TryGetValue(entry, out result))
                {
                    this.Trace(false, $"M4476-03: ZIP content entry for {entry.FullName.Quote()}.");
                    result = new ZipFileContent(this, entry);
                    _contentmap.Add(entry, result);
                }
            }

            return result;
        }

        private Change CreateChangeFromEntry(ZipArchiveEntry file)
        {
            var content = this.GetContentForEntry(file);
            // The change is named by the entry's last segment. Both times come from LastWriteTime
            // with its offset dropped.
            return ChangeSetFactory.File(file.Name, content)
                .WithIncarnation(file.LastWriteTime.DateTime)
                .WithChangeTime(file.LastWriteTime.DateTime);
        }

        /// <summary>
        /// For each child of path, a container becomes a directory and is filled recursively with
        /// the child's name appended. Any other value becomes a file change. Each change is added
        /// only after its own subtree is built.
        /// </summary>
        private void ContainerFromTree(IChangeContainer container, Tree<ZipArchiveEntry> tree, IEnumerable<string> path)
        {
            foreach (var p in tree.Children(path))
            {
                var value = p.Value; var name = p.Path.Last();

                Change change;

                if (IsContainer(value))
                {
                    change = ChangeSetFactory.Directory(name);
                    ContainerFromTree(change, tree, path.Concat(new[] { name }));
                }
                else
                {
                    change = this.CreateChangeFromEntry(value);
                }

                container.AddElement(change);
            }
        }
    }
}
