/*
 * Path string helpers. SplitPathInfo wraps the SplitPath output in a PathInfo. CombineNames joins
 * names with "/" and adds no leading or trailing slash, so ["a","b"] gives "a/b" and an empty
 * sequence gives "".
 */
using Common;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NodePath = System.Collections.Generic.IEnumerable<string>;

namespace DORLERIA.Extensions
{
    internal static class PathOperations
    {
        public static PathInfo SplitPathInfo(this string path)
        {
            return new PathInfo(path.SplitPath());
        }

        public static string CombineNames(this NodePath names)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var name in names)
            {
                if (sb.Length > 0) sb.Append("/");
                sb.Append(name);
            }
            return sb.ToString();
        }
    }
}
