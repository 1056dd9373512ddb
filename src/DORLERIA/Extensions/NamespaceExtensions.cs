/*
 * Wraps INamespaceIO with helpers that build ReadOptions queries for common lookups and open
 * content streams. GetStats reads a path with depth 0 and IncludeSelf and takes the last returned
 * element as the entry. Exists and OpenStream build on GetStats. OpenStream resolves an entry
 * either to a dynamic stream or to a repository stream decoded by ContentSourceParser. The
 * identity helpers fall back from the label and URI interfaces to strings based on the hash code.
 */
using DORLERIA.Changes;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
using DORLERIA.Streams;
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DORLERIA.Extensions
{
    public static class NamespaceExtensions
    {
        /// <summary>
        /// Change sets are written one at a time in enumeration order; each write's result is
        /// discarded, and an exception stops the remaining writes.
        /// </summary>
        public static void Write(this INamespaceIO n, IEnumerable<ChangeSet> csetlist)
        {
            foreach (var cset in csetlist)
            {
                n.Write(cset);
            }
        }

        /// <summary>
        /// Returns the same instance so writes can be chained; the generic T keeps the caller's
        /// concrete type.
        /// </summary>
        public static T WithChangeSet<T>(this T n, ChangeSet cset) where T : INamespaceIO
        {
            n.Write(cset);
            return n;
        }

        public static INamespaceNode ToNode(this INamespaceIO n) => new NamespaceNode(n);

        /// <summary>
        /// Without a label, the ID falls back to the object's GetHashCode, so it is only as
        /// distinctive as that hash.
        /// </summary>
        public static string GetID(this INamespaceIO argument)
            => (argument is INamespaceWithLabel ns) ?
            ns.Label :
            $"X3422-02/{argument.GetHashCode()}";

        /// <summary>
        /// Depth 0 with IncludeSelf asks for the entry itself, and LastOrDefault takes the final
        /// element; a null change set or an empty element list yields null.
        /// </summary>
        public static Change GetStats(this INamespaceIO io, string path)
        {
            var query = new ReadOptions()
            {
                Path = path.SplitPath(),
                MaximumDepth = 0,
                IncludeSelf = true,
            };
            var cset = io.Read(query);
            var dir = cset?.Elements?.LastOrDefault();
            return dir;
        }

        public static bool Exists(this INamespaceIO io, string path) => Exists(io, path.SplitPath());

        public static bool Exists(this INamespaceIO io, IEnumerable<string> path)
        {
            var output = false;
            var stats = io.GetStats(path);
            // An entry whose kind fails IsUserVisible counts as absent, so Exists can return false
            // while GetStats returns a change.
            if (stats != null && stats.Kind.IsUserVisible())
            {
                output = true;
            }

            return output;
        }

        /// <summary>
        /// Same query as the string overload, but this one returns the element's Clone() rather
        /// than the element itself.
        /// </summary>
        public static Change GetStats(this INamespaceIO io, IEnumerable<string> path)
        {
            var query = new ReadOptions(path)
            {
                MaximumDepth = 0,
                IncludeSelf = true,
            };
            var cset = io.Read(query);
            var dir = cset?.Elements?.LastOrDefault();
            return dir?.Clone();
        }

        /// <summary>
        /// Depth 0 without IncludeSelf returns the entries directly under the path, not the entry
        /// at the path.
        /// </summary>
        public static ChangeSet GetChildren(this INamespaceIO n, string path = null)
        {
            var query = new ReadOptions()
            {
                Path = path.SplitPath(),
                MaximumDepth = 0,
            };
            return n.Read(query);
        }

        public static ChangeSet GetChildren(this INamespaceIO n, IEnumerable<string> path)
        {
            var query = new ReadOptions(path)
            {
                MaximumDepth = 0,
            };
            return n.Read(query);
        }

        /// <summary>
        /// No MaximumDepth is set, so these options do not limit the read's depth.
        /// </summary>
        public static ChangeSet GetSnapshot(this INamespaceIO n, string path = null)
        {
            var query = new ReadOptions()
            {
                Path = path.SplitPath()
            };
            return n.Read(query);
        }

        public static ChangeSet GetSnapshot(this INamespaceIO n, IEnumerable<string> path,
            bool includeself = false, bool includedeleted = false)
        {
            var query = new ReadOptions(path)
            {
                IncludeSelf = includeself,
                IncludeDeleted = includedeleted,
            };
            return n.Read(query);
        }

        /// <summary>
        /// Throws FileNotFoundException when the path has no entry or its content is neither
        /// dynamic nor stream content.
        /// </summary>
        public static Stream OpenStream(this INamespaceIO n, string path)
        {
            var stream = OpenStream(n, n.GetStats(path));
            if (stream == null)
            {
                throw new FileNotFoundException($"unable to resolve path \"{path}\" to a stream.");
            }

            return stream;
        }

        public static Stream OpenStream(this INamespaceIO n, IEnumerable<string> path)
        {
            var stream = OpenStream(n, n.GetStats(path));
            if (stream == null)
            {
                // The message combines the namespace's ToString with the slash-joined path.
                var n_info = $"[{n}]" + path.ToSeparatorList("/");
                throw new FileNotFoundException($"unable to resolve path {(n_info.Quote())} to a stream.");
            }

            return stream;
        }

        /// <summary>
        /// Returns null for a null change or for unsupported content; the public overloads turn
        /// that null into FileNotFoundException.
        /// </summary>
        private static Stream OpenStream(this INamespaceIO n, Change c)
        {
            Stream stream = null;
            Log.Warning("TODO: [NamespaceExtensions.OpenStream] deprectroute!!");
            if (c != null)
            {
                // Dynamic content produces its own stream, and the content object is passed to the
                // current DisposalContext for disposal; without a context this is only logged.
                if (c.Content is IDynamicStreamContent dsc && dsc.IsDynamic)
                {
                    stream = ((IDynamicStreamContent)c.Content).GetContent();

                    if (DisposalContext.HasCurrent)
                    {
                        DisposalContext.Current.AddDisposal(dsc);
                    }
                    else
                    {
                        Log.Warning($"[{nameof(NamespaceExtensions)}] opened dynamic stream without a [{nameof(DisposalContext)}].");
                    }
                }
                else if (c.Content is IStreamContent istream)
                {
                    // Stored stream content needs the namespace's repository, and a missing
                    // repository throws instead of returning null.
                    IStreamRepository repository = null;
                    if (n is INamespaceWithRepository nsr)
                    {
                        repository = (IStreamRepository)nsr.Repository;
                    }
                    else
                    {
                        Log.Warning("namespace [{0}] does not support [INamespaceWithRepository].", n);
                    }

                    if (repository == null)
                    {
                        throw new Exception("[OpenStream] no repository available for content stream.");
                    }

                    var parser = new DORLERIA.Content.ContentSourceParser(repository);
                    stream = parser.Parse(istream);
                }
            }

            return stream;
        }

        /// <summary>
        /// A namespace that implements INamespaceWithURI must supply a non-blank URI or this
        /// throws; any other namespace gets a synthetic URI built from GetID.
        /// </summary>
        public static string GetURI(this INamespaceIO argument)
        {
            string output;
            if (argument is INamespaceWithURI uri)
            {
                output = uri.URI;
                if (string.IsNullOrWhiteSpace(output))
                {
                    throw new ArgumentException($"E3422-01: namespace I/O [{argument}] was missing an URI.");
                }
            }
            else
            {
                output = $"quasadex:namespace:unidentified:{argument.GetID()}";
            }
            return output;
        }

        /// <summary>
        /// Returns null when the namespace exposes no repository; the cast throws if the exposed
        /// repository is not an IStreamRepository.
        /// </summary>
        public static IStreamRepository GetRepository(this INamespaceIO n)
            => n is INamespaceWithRepository ns ?
            (IStreamRepository) ns.Repository :
            null;
    }
}
