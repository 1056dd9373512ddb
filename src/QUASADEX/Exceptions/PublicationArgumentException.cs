/*
 * Derives from ArgumentException, so ArgumentException handlers catch it; this constructor leaves
 * ParamName null.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class PublicationArgumentException : ArgumentException, IGeneralException
    {
        public PublicationArgumentException( string message )
            : base( message )
        {
        }
    }
}
