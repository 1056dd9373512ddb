/*
 * Describes a path given to shell commands as both a string and a segment array, plus flags for
 * locality and for being relative. When built from a string, the segments are parsed lazily on
 * first use. When built from an array, the string is built at once from the segments. The static
 * helpers build new instances and take locality from the root or source.
 */
using Common;
using System;
using System.IO;
using System.Linq;

namespace DORLERIA.Shell.Model
{
    public class PathSpecModel
    {
        private readonly Lazy<string[]> _segments;

        public string PathString { get; }

        public string FileName => Path.GetFileName(PathString);

        public string[] Segments => _segments.Value;

        public bool IsLocal { get; }

        public bool IsRelative { get; }

        /// <summary>
        /// The empty path has no segments, is not local, and IsRelative stays false.
        /// </summary>
        public PathSpecModel()
        {
            PathString = "";
            _segments = new Lazy<string[]>(() => new string[0]);
        }

        public PathSpecModel(string path, bool islocal = false)
        {
            PathString = path;
            IsLocal = islocal;
            // Relativity is decided by Path.IsPathRooted on the string, independently of how the
            // segments are parsed.
            IsRelative = !Path.IsPathRooted(path);
            _segments = new Lazy<string[]>(() => PathBuilder.Parse(PathString).ToArray());
        }

        /// <summary>
        /// IsRelative is left false here, so paths built from segments, including Combine and
        /// GetContainer results, are treated as rooted when they are later combined.
        /// </summary>
        public PathSpecModel(string[] segments, bool islocal = false)
        {
            IsLocal = islocal;
            _segments = new Lazy<string[]>(() => segments);
            // Reading Segments forces the Lazy at once, and the array it holds is the one passed
            // in.
            PathString = Segments.ToPath();
        }

        public static PathSpecModel FromPath(System.Collections.Generic.IEnumerable<string> segments, bool islocal = false)
        {
            return new PathSpecModel(segments.ToArray(), islocal);
        }

        public static PathSpecModel GetContainer(PathSpecModel source)
        {
            var count = source.Segments.Length;

            // The container keeps the path's locality; a path with no segments is returned unchanged.
            return count > 0 ? FromPath(source.Segments.Take(count - 1), source.IsLocal) : source;
        }

        public static PathSpecModel Combine(
            PathSpecModel root,
            PathSpecModel rpath)
        {
            // A rooted rpath replaces root entirely, and a relative one is appended. Example: root
            // a/b with rpath c gives segments a, b, c with root's locality; rpath's own locality
            // is dropped.
            return rpath.IsRelative ? FromPath(root.Segments.Concat(rpath.Segments), root.IsLocal) : rpath;
        }

        public static PathSpecModel Combine(
            PathSpecModel root,
            params string[] segments)
        {
            return FromPath(root.Segments.Concat(segments), root.IsLocal);
        }

        /// <summary>
        /// Prefixes local: or dorleria: so that the locality shows in the string form.
        /// </summary>
        public override string ToString() => $"{GetType().Name}({(IsLocal ? "local:" : "dorleria:")}{PathString})";
    }
}
