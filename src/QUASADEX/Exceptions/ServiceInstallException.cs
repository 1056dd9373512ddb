/*
 * Carries a message and an optional inner exception, which defaults to null; implements
 * IGeneralException like the other service exceptions here.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class ServiceInstallException : Exception, IGeneralException
    {
        /// <exclude />
        public ServiceInstallException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
