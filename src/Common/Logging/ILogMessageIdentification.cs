namespace Common.Logging {
    /// <summary>
    /// Where a log message was written: machine, process and thread.
    /// </summary>
    public interface ILogMessageIdentification {
        string MachineName { get; }
        string ProcessIdentifier { get; }
        string ThreadIdentifier { get; }
    }
}
