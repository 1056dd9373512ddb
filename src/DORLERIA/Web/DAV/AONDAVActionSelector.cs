/*
 * Subclasses DAVActionSelector without adding any members, so it behaves exactly as its base.
 */
using Communication.Server.DAV.Factory;

namespace DORLERIA.Web.DAV
{
    class AONDAVActionSelector : DAVActionSelector
    {
        public AONDAVActionSelector() { }

    }
}
