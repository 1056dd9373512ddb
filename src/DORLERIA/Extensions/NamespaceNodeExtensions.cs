/*
 * Navigation and inspection helpers for INamespaceNode, each forwarding to the node's namespace N
 * with the node's Path. Child listing and descendant lookup issue depth-0 reads and wrap each
 * returned change in a new NamespaceNode linked to its parent. The kind checks read the node's R
 * change without touching the namespace.
 */
using DORLERIA.Changes;
using DORLERIA.Diagnostics;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
using Common;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DORLERIA.Extensions
{
    public static class NamespaceNodeExtensions
    {
        /// <summary>
        /// Iterator method: the read runs when the result is enumerated, not when the method is
        /// called. A null container yields nothing, and depth 0 without IncludeSelf lists the
        /// direct children.
        /// </summary>
        public static IEnumerable<INamespaceNode> GetChildren(this INamespaceNode container, bool includedeleted = false)
        {
            if (!container.IsNull)
            {
                var query = new ReadOptions();
                query.Path = container.Path;
                query.MaximumDepth = 0;
                query.IncludeDeleted = includedeleted;

                var cset = container.N.Read(query);
                foreach (var change in cset.Elements)
                {
                    yield return new NamespaceNode(container, change);
                }
            }
        }

        public static Change GetStats(this INamespaceNode node)
        {
            return node.N.GetStats(node.Path);
        }

        public static ChangeSet GetSnapshot(this INamespaceNode node, bool includeself = false)
        {
            return node.N.GetSnapshot(node.Path, includeself);
        }

        /// <summary>
        /// Depth 0 with IncludeSelf reads just the entry at the path, which lets GetDescendant step
        /// one name per read.
        /// </summary>
        private static ReadOptions DirectoryQueryOptions(IEnumerable<string> path)
        {
            return new ReadOptions()
            {
                Path = path.ToArray(),
                MaximumDepth = 0,
                IncludeSelf = true
            };
        }

        /// <summary>
        /// For path ["a","b"], this reads container/a and then container/a/b, chaining nodes as it
        /// goes; the first missing step throws FileNotFoundException naming the whole requested
        /// path, and an empty path returns the container itself.
        /// </summary>
        public static INamespaceNode GetDescendant(this INamespaceNode container, IEnumerable<string> path)
        {
            var latest = container;
            foreach (var name in path)
            {
                var query = DirectoryQueryOptions(latest.Path.Concat(new string[] { name }));
                Change change = null;
                var cset = latest.N.Read(query);
                if (cset != null)
                {
                    change = cset.Elements.FirstOrDefault();
                }

                if (change == null)
                {
                    throw new FileNotFoundException($"path {path.ToSeparatorList("/").Quote()} not found.");
                }
                latest = new NamespaceNode(latest, change);
            }

            return latest;
        }
        /// <summary>
        /// Delegates to NamespaceNodeDescendantSearch, which also sets remaining.
        /// </summary>
        public static INamespaceNode TryGetDescendant(this INamespaceNode container, IEnumerable<string> path, out string[] remaining)
        {
            return new NamespaceNodeDescendantSearch(container)
                .TryGetDescendant(path, out remaining);
        }

        public static Stream OpenStream(this INamespaceNode node)
        {
            return node.N.OpenStream(node.Path);
        }

        /// <summary>
        /// A node with an empty path, such as the root, is reported as "(unnamed-node)".
        /// </summary>
        public static string GetName(this INamespaceNode node)
        {
            return node.Path.Length > 0 ? node.Path.Last() : "(unnamed-node)";
        }

        public static bool IsFile(this INamespaceNode node)
        {
            return node.R.Kind == Template.Regular;
        }

        /// <summary>
        /// The root kind counts as a directory as well as the Directory kind.
        /// </summary>
        public static bool IsDirectory(this INamespaceNode node)
        {
            return node.R.Kind == Template.Root ||
                node.R.Kind == Template.Directory;
        }

        public static bool IsAttribute(this INamespaceNode node)
        {
            return node.R.Kind == Template.AttributeFile;
        }

    }
}
