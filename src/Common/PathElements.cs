using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// The segments of a path, as <see cref="PathBuilder.Parse"/> gives them.
    /// </summary>
    public class PathElements : List<string>
    {
        public PathElements(IEnumerable<string> segments) : base(segments)
        {
        }
    }
}
