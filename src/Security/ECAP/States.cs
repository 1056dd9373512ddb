/*
 * State classes for the ECAP state machine. Code tests the state by type, so the base classes
 * Initial, Ready, Pending and Interactive, together with marker interfaces such as AcceptSecret
 * and AcceptValidation, group states by what they permit. For example, CalculateSharedSecret
 * requires AcceptSecret, and ECAProtocol01State requires an Initial starting state. ToString
 * yields the class name used in state-change traces.
 */
using System;

namespace Security.ECAP {
    internal abstract class ProtocolState {
        public override String ToString() => GetType().Name;
    }
}

namespace Security.ECAP.States {
    // Base classes

    internal abstract class Initial : ProtocolState {
    }

    internal abstract class Ready : ProtocolState {
    }

    internal abstract class Pending : ProtocolState {
    }

    internal abstract class Interactive : ProtocolState {
    }

    // Client

    internal class ClientInitial : Initial {
    }

    internal class Failure : ProtocolState {
    }

    // Server

    internal class ServerInitial : Initial {
    }

    /// <summary>
    /// Its AcceptSecret marker is what lets the server compute the shared secret after loading R1.
    /// </summary>
    internal class ServerStarted : ProtocolState, AcceptSecret, AcceptValidation {
    }

    internal class ServerCommitmentOK : ProtocolState {
    }

    // Authority

    internal class AuthorityInitial : Initial {
    }

    internal class AuthorityProcessFirstRequest : Pending, AcceptSecret, AcceptValidation {
    }

    internal class AuthorityWaitRequest : Pending {
    }

    internal class AuthorityProcessSubsequentRequest : Pending, AcceptValidation {
    }

    internal class AuthorityReady : Ready, AuthorityCanPublish, AllowCertificate, AcceptValidation {
    }

    internal class AuthorityPublished : Ready {
    }
}
