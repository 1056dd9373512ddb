namespace Common.Exceptions
{
    /// <summary>
    /// An exception that knows where in a source (file, script, procedure) it was raised;
    /// <see cref="ExceptionExtensions.ToSummaryString"/> prints the location below its message.
    /// </summary>
    public interface IExceptionWithSourceLocation
    {
        string Location { get; }
    }
}
