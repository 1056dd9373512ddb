/*
 * Extends the CanConvert check with conversion of a content specifier into a new specifier using
 * untyped parameters.
 */
using System;

using QUASADEX.Commands;


namespace QUASADEX.Interfaces
{
    public interface IContentSpecifierFormatConverter : IContentFormatConverter
    {
        #region Members

        ContentSpecifier Convert(ContentSpecifier input, object parameters);

        #endregion
    }
}
