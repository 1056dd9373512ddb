using System;
using System.Collections.Generic;

namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A result that is shown as a table: the type of its records and the records.
    /// </summary>
    public interface IRecordSource
    {
        Type GetRecordType();

        IEnumerable<object> GetRecords();
    }
}
