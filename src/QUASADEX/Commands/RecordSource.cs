using System;
using System.Collections.Generic;

using QUASADEX.Interfaces;

namespace QUASADEX.Commands
{
    /// <summary>
    /// A record source whose records are of type T.
    /// </summary>
    public abstract class RecordSource<T> : IRecordSource
    {
        public Type GetRecordType() => typeof(T);

        public abstract IEnumerable<object> GetRecords();
    }
}
