namespace QUASADEX.Commands
{
    /// <summary>
    /// The status a command result reports.
    /// </summary>
    public enum CommandStatusCode
    {
        Success,
    }
}
