/*
 * Pairs a label with its argument, and holds a header, columns, a command template and actions for
 * table rendering.
 */
using System.Collections.Generic;
using QUASADEX.Commands.Workspace;

namespace QUASADEX.Commands.Database.Parameters
{
    public class LabeledSelector
    {
        public object Label;

        public object Argument;
    }

    public class TableRenderingControlData
    {
        public object Header;

        public List<ColumnDescriptor> Columns;

        public object CommandTemplate;

        public List<ActionCommandDescriptor> Actions;
    }
}
