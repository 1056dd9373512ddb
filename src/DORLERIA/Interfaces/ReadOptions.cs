/*
 * Query options for namespace Read calls: time bounds, depth, which entries to include, path,
 * collection name and content source. Each constructor leaves Path non-null; string paths are
 * parsed through PathBuilder and sequences are copied into arrays.
 */
using DORLERIA.Content;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Interfaces
{
    public class ReadOptions
    {
        public DateTime? NotBefore { get; set; }
        public DateTime? NotAfter { get; set; }
        public int? MaximumDepth { get; set; }
        public bool IncludeSelf { get; set; }
        public bool IncludeDeleted { get; set; }
        public bool IncludeHistory { get; set; }
        public string[] Path { get; set; }
        public string CollectionName { get; set; }
        public IDynamicContentSource ContentSource { get; set; }

        public ReadOptions() { Path = new string[0]; }

        public ReadOptions(string path) { Path = PathBuilder.Parse(path).ToArray(); }

        public ReadOptions(IEnumerable<string> path) { Path = path.ToArray(); }

        /// <summary>
        /// The copy constructor does not carry over CollectionName or ContentSource, which stay
        /// null; a null source gives default options with an empty path.
        /// </summary>
        public ReadOptions(ReadOptions other)
        {
            if (other != null)
            {
                IncludeSelf = other.IncludeSelf;
                MaximumDepth = other.MaximumDepth;
                IncludeHistory = other.IncludeHistory;
                IncludeDeleted = other.IncludeDeleted;
                NotBefore = other.NotBefore;
                NotAfter = other.NotAfter;
                Path = other.Path ?? new string[0];
            }
            else
            {
                Path = new string[0];
            }
        }

        public ReadOptions(ReadOptions other, IEnumerable<string> path) : this(other)
        {
            Path = path.ToArray();
        }

        /// <summary>
        /// Shallow copy: the clone shares the same Path array, so changing its elements affects
        /// both copies, while assigning a new array does not.
        /// </summary>
        public ReadOptions Clone() => (ReadOptions) this.MemberwiseClone();
    }
}
