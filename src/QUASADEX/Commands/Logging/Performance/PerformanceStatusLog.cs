/*
 * Defines a serializable performance status report: a collection that exposes its item array as
 * records, and items that give a counter's identifier, name, value kind, value and sample count.
 * Value and SampleCount are right-aligned when rendered as HTML cells.
 */
using System.Collections.Generic;
using QUASADEX.Attributes;

using Common;

namespace QUASADEX.Commands.Logging.Performance
{
    [SerializationSyntax(SyntaxIdentifier.PerformanceStatusCollection)]
    public class PerformanceStatusCollection: RecordSource<PerformanceStatusItem>
    {
        [SerializationSyntax(1)]
        public PerformanceStatusItem[] Items;

        public override IEnumerable<object> GetRecords()
        {
            return this.Items;
        }
    }

    [SerializationSyntax(SyntaxIdentifier.PerformanceStatusItem)]
    public class PerformanceStatusItem
    {
        [SerializationSyntax(1)]
        public string CounterIdentifier;

        [SerializationSyntax(2)]
        public string CounterName;

        [SerializationSyntax(3)]
        public Commands.Logging.Performance.PerformanceValueKind Kind;

        [SerializationSyntax(4)]
        [Attributes.HTML.HtmlCellContentAlignment(Attributes.HTML.HorizontalContentAlignment.Right)]
        public object Value;

        [SerializationSyntax(5)]
        [Attributes.HTML.HtmlCellContentAlignment(Attributes.HTML.HorizontalContentAlignment.Right)]
        public long SampleCount;
    }
}
