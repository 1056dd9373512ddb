namespace SQL2DB.Diagnostics
{
    /// <summary>
    /// Trace switches of the native engine library, selected by type (the host's -t libdb).
    /// </summary>
    public class EngineVerboseTraceFlag
    {
    }

    public class EngineInstallerTraceFlag
    {
    }

    public class EngineLogReaderTraceFlag
    {
    }

    public class EngineDebugBuildTraceFlag
    {
    }
}
