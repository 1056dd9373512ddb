namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Status a console reports.
    /// </summary>
    public enum ConsoleReportCode
    {
    }
}
