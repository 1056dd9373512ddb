namespace QUASADEX.Commands.Errors
{
    /// <summary>
    /// Describes an error that an exception raised.
    /// </summary>
    public class ExceptionErrorInfo : ErrorInfo
    {
    }
}
