/*
 * Returns the attributes attached to one data reader column, selected by index.
 */
using System.Collections.Generic;


namespace QUASADEX.Interfaces
{
    public interface
    IDataReaderColumnAttributes
    {
        #region Members

        IEnumerable<object> GetAttributes(int column);

        #endregion
    }
}
