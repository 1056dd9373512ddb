namespace QUASADEX.Commands.Errors
{
    /// <summary>
    /// Describes an error so that it can travel as a result.
    /// </summary>
    public class ErrorInfo
    {
    }
}
