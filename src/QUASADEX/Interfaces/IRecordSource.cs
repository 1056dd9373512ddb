using System;
using System.Collections.Generic;

namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A result that lists records of one type, shown as the rows of a table.
    /// </summary>
    public interface IRecordSource
    {
        Type GetRecordType();

        IEnumerable<object> GetRecords();
    }
}
