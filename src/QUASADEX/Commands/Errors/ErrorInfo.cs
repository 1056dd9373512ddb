namespace QUASADEX.Commands.Errors
{
    /// <summary>
    /// Describes an error so that it can travel as a result: the message, type name and stack
    /// trace of the exception, its reason, and the errors that caused it.
    /// </summary>
    public class ErrorInfo
    {
        public string Message;

        public string TypeName;

        public string StackTrace;

        public ErrorReason Reason;

        public ErrorInfo[] Errors;
    }
}
