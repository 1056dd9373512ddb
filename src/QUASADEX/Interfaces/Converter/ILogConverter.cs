namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts logs from and to the forms the commands use.
    /// </summary>
    public interface ILogConverter
    {
        /// <summary>
        /// The text form of a command result for a log message; et may be null.
        /// </summary>
        string ConvertResultToText(object result, IExecutionTarget et);
    }
}
