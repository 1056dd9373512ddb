/*
 * Exception with code E2120-07 and no action text. The message embeds the Quote form of the
 * service name, and the given inner exception is kept as InnerException.
 */
using System;
using Common;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class ServiceManagerNotFoundException : Exception, IGeneralException
    {
        public ServiceManagerNotFoundException(string servicename, Exception inner)
            : base("E2120-07: service " + servicename.Quote() + " was not found.", inner)
        {
        }
    }
}
