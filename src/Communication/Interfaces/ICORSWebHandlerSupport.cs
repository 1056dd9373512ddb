/*
 * Sets CORS response headers, taking the session and context as untyped objects.
 */
namespace Communication.Interfaces
{
    using global::Common;

    [ObjectFactory]
    public interface ICORSWebHandlerSupport
    {
        void SetCORSResponseHeaders(object session, object context);
    }
}
