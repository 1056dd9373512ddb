namespace Communication.Interfaces
{
    /// <summary>
    /// A hold that keeps a browser session active, from AcquireHold until it is handed back to
    /// ReleaseHold.
    /// </summary>
    public interface IWebBrowserSessionHold
    {
    }
}
