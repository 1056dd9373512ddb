using System;

namespace Common
{
    /// <summary>
    /// Describes how a member shows as a column of a record view: its cell template, whether it is
    /// shown by default, its alignment, label and width. The data classes name the same settings
    /// in several ways; each of them lands in one of those five.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ColumnDescriptorAttribute : Attribute
    {
        private readonly string _celltemplate;
        private readonly bool _visible;
        private readonly string _label;
        private string _textalign;
        private string _width;
        private MIColumnAlignment _alignment;

        public ColumnDescriptorAttribute(
            string celltemplate = null, bool visible = true, string label = null, bool isFilterable = false, bool Sortable = false,
            string align = null, string width = null, string column_format_string = null, string Alignment = null, string Width = null,
            bool Filterable = false, string CellWidth = null, string Datatype = null, string Uri = null)
        {
            _celltemplate = celltemplate ?? Datatype;
            _visible = visible;
            _label = label;
            _textalign = align ?? Alignment;
            _width = width ?? Width ?? CellWidth ?? column_format_string;
            this.Sortable = Sortable;
            this.Filterable = isFilterable || Filterable;
            this.Uri = Uri;
        }

        public string CellTemplate => _celltemplate ?? Style;

        public bool IsVisibleByDefault => _visible && Visible && !IsOptional;

        public string TextAlign => _textalign;

        public string Label => _label ?? Title ?? Header;

        public string Width { get => _width; set => _width = value; }

        public MIColumnAlignment Alignment
        {
            get => _alignment;
            set { _alignment = value; _textalign = value.ToString().ToLowerInvariant(); }
        }

        public string Style { get; set; }

        public bool Visible { get; set; } = true;

        public bool IsOptional { get; set; }

        public string Title { get; set; }

        public string Header { get; set; }

        public string Link { get; set; }

        public bool Identity { get; set; }

        public bool Sortable { get; set; }

        public bool Filterable { get; }

        public string Uri { get; }
    }
}
