/*
 * Preferences an acceptor can state; the protected constructor leaves only subclasses such as
 * AcceptorInviterPreference, with its skip-pairing-confirmation flag, to be created.
 */
using System;

namespace Communication.Server.DIGID.Commands
{

    public abstract class AcceptorPreference
    {
        protected AcceptorPreference() { }
    }

    public class AcceptorInviterPreference : Communication.Server.DIGID.Commands.AcceptorPreference
    {
        public Boolean SkipPairingConfirmation;

        public AcceptorInviterPreference() { }
    }
}
