/*
 * Message-only exception deriving from Exception; its constructor accepts no inner cause.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class MailTransmissionPlanException : Exception
    {
        public MailTransmissionPlanException( string message ) : base( message )
        {
        }
    }
}
