using System;
using System.Collections.Generic;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class EncryptionKeyUnavailableException : AggregateException
    {
        /// <exclude/>
        public EncryptionKeyUnavailableException( string message )
            : base( message )
        {
        }

        /// <exclude/>
        public EncryptionKeyUnavailableException( string message, IEnumerable<Exception> inners )
            : base( message, inners )
        {
        }
    }
}
