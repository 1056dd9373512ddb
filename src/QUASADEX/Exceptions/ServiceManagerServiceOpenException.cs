/*
 * Builds its message from a fixed error code and the service name quoted by Quote, and passes the
 * given inner exception on unchanged.
 */
using System;
using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class ServiceManagerServiceOpenException : Exception, IGeneralException
    {
        /// <exclude/>
        public ServiceManagerServiceOpenException( string servicename, Exception inner  )
           : base( "E2120-07: service " + servicename.Quote() + " was not opened.", inner )
        {
        }
    }
}
