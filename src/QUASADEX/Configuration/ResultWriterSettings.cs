/*
 * Process-wide switches for result writing; as static bool fields they start false, and any code
 * can set them.
 */
namespace QUASADEX.Configuration
{

public static class ResultWriterSettings
{
    public static bool ShowCommandLog;
    public static bool ShowLogDetails;
    public static bool ShowErrorStackTrace;
    public static bool ShowCommandExecutionException;
    public static bool ShowCommandHeader;
}
}
