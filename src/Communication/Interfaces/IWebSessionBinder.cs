namespace Communication.Interfaces
{
    /// <summary>
    /// allows for variable establishment of that association process for a session and the http objects and
    /// request response processing...
    /// </summary>
    public interface IWebSessionBinder
    {
        /// <summary>
        /// This follows the Try pattern: it returns false and sets session to null when no session
        /// is bound.
        /// </summary>
        bool TryGetSession(out IWebBrowserSession session);
    }
}
