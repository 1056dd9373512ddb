/*
 * Message-only exception implementing IGeneralException; it derives directly from Exception, not
 * from ConversationException.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class ConversationNotFoundException : Exception, IGeneralException
    {
        public ConversationNotFoundException( string message )
            : base( message )
        {
        }
    }
}
