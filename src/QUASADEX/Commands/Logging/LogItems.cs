/*
 * Defines a log item body, and a collection that exposes its items as LogItem records along with a
 * rendering choice and a URI. Items is created empty at construction, so GetRecords returns an
 * empty sequence rather than null unless the list is replaced.
 */
using System;
using System.Collections.Generic;

using QUASADEX.Attributes;

namespace QUASADEX.Commands.Logging
{
    [SerializationSyntax(SyntaxIdentifier.LogItemBody)]
    public class LogItemBody
    {
        [SerializationSyntax(1)]
        public string ContentType;

        [SerializationSyntax(2)]
        public object Content;
    }

    [SerializationSyntax(SyntaxIdentifier.LogItemCollection)]
    [HtmlConverter("LogItemToHtmlConverter")]
    [HtmlDecorator("LogDecorationManager")]
    public class LogItemCollection:Interfaces.IRecordSource
    {
        public System.Type GetRecordType()
        {
            return typeof(LogItem);
        }

        public IEnumerable<object> GetRecords()
        {
            return this.Items;
        }

        [SerializationSyntax(1)]
        public List<LogItem> Items = new List<LogItem>();

        [SerializationSyntax(2)]
        public LogItemRendering Rendering;

        [SerializationSyntax(3)]
        public string URI;
    }
}
