/*
 * Exception whose message joins the code E2120-08 with the service name and the action, each
 * passed through Quote, and that keeps the given cause as InnerException. It also implements
 * IGeneralException.
 */
using System;
using Common;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class ServiceManagerControlException : Exception, IGeneralException
    {
        public ServiceManagerControlException(string servicename, string action, Exception inner)
            : base("E2120-08: service " + servicename.Quote() + " control " + action.Quote() + " was unsuccessful.", inner)
        {
        }
    }
}
