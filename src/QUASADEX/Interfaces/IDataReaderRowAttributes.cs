/*
 * Exposes a row Type for a data reader.
 */
using System;


using QUASADEX.Interfaces;

namespace QUASADEX.Interfaces
{
    public interface IDataReaderRowAttributes
    {
        #region Members

        Type RowType { get; }

        #endregion
    }
}
