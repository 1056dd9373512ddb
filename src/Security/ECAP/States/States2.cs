/*
 * More server and client states. The server's Challenge path runs through ServerInitial,
 * ServerStarted, ServerCommitmentOK, ServerWaitResponse, ServerProcessResponse, optionally
 * ServerTicketCheckout, then ServerTicketPrepare and ServerReady.
 */
namespace Security.ECAP.States {
    // Server

    internal class ServerWaitResponse : Pending {
    }

    /// <summary>
    /// Entered after each Status; a further Request is handled from here by ProcessNextRequest.
    /// </summary>
    internal class ServerWaitRequest : Pending {
    }

    // Client 

    internal class ClientStarted : Pending, AcceptSecret, AcceptCertificate {
    }

    internal class ClientChallengeProcessed : Pending {
    }

    internal class ClientPeerSet : Pending {
    }

    internal class ClientPeerChallengeOK : Pending, AcceptValidation, NoItemsAfter {
    }

    /// <summary>
    /// Among the server states here, this is the only one marked AcceptCertificate.
    /// </summary>
    internal class ServerProcessResponse : Pending, AcceptCertificate {
    }

    internal class ServerTicketCheckout : Pending {
    }

    internal class ServerTicketPrepare : Pending {
    }

    internal class ServerProcessFirstRequest : Pending {
    }

    internal class ServerProcessSubsequentRequest : Pending, AcceptValidation {
    }

    internal class ClientResponseSent : Pending {
    }

    internal class ClientTicketProcess : Pending {
    }

    internal class ClientResponsePrepare : Pending {
    }

    // Server

    internal class ServerPeerSet : Pending {
    }

    internal class ServerPeerResponseOK : Pending, AcceptValidation, NoItemsAfter {
    }

    // Client

    internal class ClientReady : Ready {
    }

    // Server

    internal class ServerReady : Ready {
    }
}
