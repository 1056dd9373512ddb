using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when an access exception was encountered while accesssing the service control manager.
    /// </summary>
    public class ServiceManagerAccessException : Exception, IGeneralException
    {
        /// <exclude/>
        public ServiceManagerAccessException( Exception inner )
            : base( "E2120-06: access to service control manager denied [" + inner.GetType().Name + "].", inner )
        {
        }
    }
}
