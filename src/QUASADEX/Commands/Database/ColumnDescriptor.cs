namespace QUASADEX.Commands.Database
{
    /// <summary>
    /// Describes one column of a rendered table; TableRenderingControlData carries a list of them.
    /// The settings come from the member's ColumnDescriptorAttribute.
    /// </summary>
    public class ColumnDescriptor
    {
        public string Name;

        public string CellTemplate;

        public bool Visible = true;

        public string TextAlign;

        /// <summary>
        /// The label's resource identifier, such as "{CV.R.ActionsColumn.Label}".
        /// </summary>
        public string Label;

        public string Width;

        /// <summary>
        /// The link template of the cell, such as "ActionsMenu".
        /// </summary>
        public string Link;

        /// <summary>
        /// The column holds the record's key.
        /// </summary>
        public bool Identity;
    }
}
