namespace Common
{
    /// <summary>
    /// Severity of a log message. Values grow with importance, so a message passes a threshold
    /// when its severity is not less than it; zero means not set.
    /// </summary>
    public enum LogSeverity
    {
        Undefined = 0,
        Trace = 100,
        Debug = 200,
        Verbose = 250,
        Network = 280,
        Information = 300,
        Status = 310,
        Notice = 320,
        Highlight = 330,
        Pimp = 340,
        Success = 350,
        Report = 360,
        Forward = 370,
        Restraint = 380,
        Warning = 400,
        Error = 500,
    }
}
