using System.Collections.Specialized;
using System.Linq;

namespace Common
{
    public static class NameValueCollectionExtensions
    {
        /// <summary>
        /// The pairs as "Name=Value", joined by <paramref name="separator"/>: the form
        /// <see cref="NameValueParser"/> reads.
        /// </summary>
        public static string ToAttributeList(this NameValueCollection collection, string separator = ";")
        {
            return string.Join(separator, collection.AllKeys.Select(key => key + "=" + collection[key]));
        }
    }
}
