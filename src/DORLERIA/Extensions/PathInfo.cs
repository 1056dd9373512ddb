using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Extensions
{
    /// <summary>
    /// A path split into its last element, Name, and the elements above it, Container.
    /// </summary>
    public class PathInfo
    {
        public String Name { get; }

        public String[] Container { get; }

        public PathInfo(IEnumerable<String> path)
        {
            var elements = path.ToArray();
            if (elements.Length == 0)
            {
                throw new ArgumentException("E2931-01: empty path.", "path");
            }
            Name = elements[elements.Length - 1];
            Container = elements.Take(elements.Length - 1).ToArray();
        }
    }
}
