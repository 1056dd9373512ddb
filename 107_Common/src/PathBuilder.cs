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
        public static IEnumerable<string> Parse(string path)
        {
            return (path ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Joins two paths to one, as in a/b and c/d to a/b/c/d.
        /// </summary>
        public static string Combine(string path, string relative) => Parse(path).Concat(Parse(relative)).ToPath();
    }
}
