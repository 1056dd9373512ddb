/*
 * Session lifecycle hooks, inherited by IWebBrowserSession: add, load, expiry, unload.
 */
namespace Communication.Interfaces
{
    public interface IWebBrowserSessionToManager
    {
        void SessionAdded();

        void PrepareForLoad();


        bool SessionExpired();

        void Unload();
    }
}
