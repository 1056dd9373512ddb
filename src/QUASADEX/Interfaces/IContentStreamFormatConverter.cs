/*
 * Extends the CanConvert check with a conversion that reads an input stream and writes to an
 * output stream, using untyped parameters.
 */
using System;
using System.IO;


namespace QUASADEX.Interfaces
{
    public interface IContentStreamFormatConverter : IContentFormatConverter
    {
        #region Members

        void Convert(Stream input, object parameters, Stream output);

        #endregion
    }
}
