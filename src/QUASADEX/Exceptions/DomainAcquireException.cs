/*
 * Subclass of the abstract DomainException, so it implements IGeneralException through that base;
 * inner is optional.
 */
using System;
using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class DomainAcquireException : DomainException
    {
        public DomainAcquireException( string message, Exception inner = null )
            : base( message, inner )
        {
        }

    }
}
