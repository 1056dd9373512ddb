namespace Tools.Build
{
    /// <summary>
    /// Trace switches of building the database library, selected by type (the host's -t libdb).
    /// </summary>
    public class LibraryBuilderTraceFlag
    {
    }

    public class CompilerOutputTraceFlag
    {
    }
}
