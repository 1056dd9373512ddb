using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class KeyStoreArgumentException : ArgumentException, IGeneralException
    {
        /// <exclude/>
        public KeyStoreArgumentException( string message )
            : base( message )
        {
        }
    }
}
