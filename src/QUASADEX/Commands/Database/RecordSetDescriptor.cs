using System.Collections.Generic;

namespace QUASADEX.Commands.Database
{
    /// <summary>
    /// Describes a record set: the name of its record type and one column per data member.
    /// </summary>
    public class RecordSetDescriptor
    {
        public string RecordType;

        public List<ColumnDescriptor> Columns = new List<ColumnDescriptor>();
    }
}
