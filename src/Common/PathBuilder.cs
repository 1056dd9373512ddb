using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Path segments from and to slash separated text.
    /// </summary>
    public static class PathBuilder
    {
        /// <summary>
        /// The segments of a path; slashes and backslashes both separate, empty segments are left
        /// out, so "/a//b/" gives a, b.
        /// </summary>
        public static PathElements Parse(string path)
        {
            return new PathElements((path ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Joins paths to one, as in a/b and c/d to a/b/c/d.
        /// </summary>
        public static string Combine(params string[] paths) => paths.SelectMany(Parse).ToPath();

        /// <summary>
        /// A URL with a relative path appended after one slash.
        /// </summary>
        public static string CombineURL(string url, string relative) => url.TrimEnd('/') + "/" + relative.TrimStart('/');

        /// <summary>
        /// The segments of the path without its last levels, as in a/b/c and 1 to a/b.
        /// </summary>
        public static string[] GetContainerPathElements(IEnumerable<string> path, int levels)
        {
            var segments = path.ToArray();
            return segments.Take(Math.Max(0, segments.Length - levels)).ToArray();
        }
    }
}
