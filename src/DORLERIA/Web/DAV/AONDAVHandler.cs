/*
 * Marks a member-less DAVHandler4330 subclass with ObjectFactory(100); AONDAVWebServer creates one
 * and sets its selector and namespace binding.
 */
using DORLERIA.Configuration;
using Common;
using Communication.Diagnostics;
using Communication.Server.DAV;
using System.Web;

namespace DORLERIA.Web.DAV
{
    [ObjectFactory(100)]
    public class AONDAVHandler : DAVHandler4330
    {
        public AONDAVHandler() { }
    }
}
