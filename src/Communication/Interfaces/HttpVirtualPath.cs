namespace Communication.Interfaces
{
    using Common;

    using System.Collections.Generic;
    using System.Linq;

    using static global::Common.PathBuilder;

    public class HttpVirtualPath
    {
        /// <summary>
        /// When set, this is an outer path that ToString shows in brackets ahead of this path's
        /// components.
        /// </summary>
        public readonly HttpVirtualPath Prefix;

        /// <summary>
        /// if true indicates the path was terminated with / and is known to be a folder rather than a file
        /// </summary>
        public bool HasTrailingPathSeparator { set; get; }

        /// <summary>
        /// The path represented as components
        /// </summary>
        public readonly string[] Path;

        /// <summary>
        /// constructs a new instance of a VirtualHttpPath object converting the specified path (web format) into components.  components
        /// will not contain path separators.
        /// </summary>
        /// <param name="path"></param>
        public HttpVirtualPath (string path, HttpVirtualPath prefix = null) 
        { 
            // This throws if path is null, and it must run before Parse because the component
            // array no longer shows whether the path ended with '/'.
            this.HasTrailingPathSeparator = path.EndsWith("/");

            this.Path = Parse(path).ToArray();

            this.Prefix = prefix;
        }

        /// <summary>
        /// This overload leaves HasTrailingPathSeparator false, and the component array is copied,
        /// so later changes to the source sequence do not affect Path.
        /// </summary>
        public HttpVirtualPath(IEnumerable<string> path, HttpVirtualPath prefix = null)
        {
            this.Path = path.ToArray();

            this.Prefix = prefix;
        }


        public override string ToString()
        {
            if (null != Prefix)
            {
                // For example, prefix "/a" with components ["b","c"] renders as "[/a]/b/c".
                return "[" + Prefix?.ToString() + "]/" + this.Path.ToSeparatorList("/");
            }

            // The leading '/' is always added and no trailing '/' is written, even when
            // HasTrailingPathSeparator is true.
            return  "/" + this.Path.ToSeparatorList("/");
        }

        /// <summary>
        /// joins the path components into a single web path.  One '/' is used to separate
        /// components.
        /// </summary>
        /// <param name="withleadingseparator">adds a / at the beginning of the encoded path</param>
        /// <returns></returns>
        public string GetRelative (bool withleadingseparator)
        {
            // The prefix is ignored here; with components ["x","y"] this returns "/x/y" or "x/y".
            return (withleadingseparator ? "/" : string.Empty) + this.Path.ToSeparatorList("/");
        }
    }
}
