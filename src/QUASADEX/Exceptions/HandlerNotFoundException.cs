/*
 * Message-only exception that derives directly from Exception and implements no interface.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class HandlerNotFoundException : Exception
    {
        public HandlerNotFoundException( string message )
            : base( message )
        {
        }
    }
}
