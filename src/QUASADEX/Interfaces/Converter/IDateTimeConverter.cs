using System;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts dates and times from and to the forms the commands use.
    /// </summary>
    public interface IDateTimeConverter
    {
        DateTime ConvertToDateTime(object argument, bool strict);
    }
}
