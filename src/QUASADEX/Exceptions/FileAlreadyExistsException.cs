/*
 * Message-only exception implementing IGeneralException; no inner exception can be attached.
 */
using System;
using QUASADEX.Interfaces;
namespace QUASADEX.Exceptions
{
    public class FileAlreadyExistsException : Exception, IGeneralException
    {
        public FileAlreadyExistsException( string message )
            : base( message )
        {
        }
    }
}
