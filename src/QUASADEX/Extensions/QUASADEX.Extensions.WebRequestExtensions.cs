/*
 * Formats web headers as "Name: value" lines joined by newlines, for debug output.
 */
using System.Collections.Generic;
using System.Net;
using Common;

namespace QUASADEX.Extensions
{
    public static class WebRequestExtensions
    {
        public static string ToDebugString(this WebHeaderCollection headers)
        {
            var items = new List<string>();
            foreach (var key in headers.Keys)
            {
                items.Add($"{key}: {headers[(string)key]}");
            }
            return items.ToSeparatorList("\n");
        }
    }
}
