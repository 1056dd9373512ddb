using QUASADEX;
using QUASADEX.Commands.Security.OpenIdentity.Results;
using Communication.Server.DIGID.Commands;

namespace Communication.Server.DIGID.Implementation.Pairing
{
    //
    // Top-level partial class core class for the object performing server side
    // functionality for the Communication.Pairing protocol
    //
    // --------------------------------------------------------------------------------------------------------
    // Usage:
    // 
    // PairingHandle supports two primary use cases:
    // 
    // 1) THE PAIRING HANDLE IS OBTAINED FROM THE COMMUNICATION SERVER
    // 
    //    In this case the server object supplies the IExecutionTarget.
    //    Authentication is provided by the IExecutionContext.
    //    The server obtains a handle and associates it with a remote identified by an OpenRing certificate.
    //    Each PairingHandle instance is of the different class and targets a different session configuration.
    //    The Establishment process proceeds through a number of states.
    //    After establishment is complete a session is associated with the handle.
    //    The state of the session determines how it is used.
    //    Typically you will want to extract the IClientSession from the handle once it is in Running state.
    //    Different client types will exhibit different behavior. I.e. different implementation of IClientSession will be provided.
    //    The service may operate for a while in the Connecting stage, as various server side operations are performed.
    // 
    // 
    // 2) THE PAIRING HANDLE IS OBTAINED FROM FACTORY METHOD DIRECTLY
    // 
    //    In this case the API controlling the process must maintain its own ExecutionTarget & Context.
    // 
    //    PairingHandleFactory handle = PairingHandle.Create(...);
    // 
    //    The API could also setup a number of event handlers on this handle to intercept various operations needed to complete the processing of the Pairing protocol.
    // 
    // 
    //
    // --------------------------------------------------------------------------------------------------------
    // DESIGN: introduction
    //
    // The overall design of PairingHandle is the following:
    //
    // The session target may or may not have a (TCP/TLS) connection. If TCP connection is missing it will be established first.
    // A handle object provides a TCP/TLS channel for the remote Acceptor.
    // The TCP is request and probe the acceptor if permits it. When TCP is established the higher-layer protcol is initiated.
    //
    // The user can proceeds to relese the handle. In this situation the handle will attempt to move the connection in the background.
    // It does that by obtaining a state-handle from acceptor. The state-handle is opaque xcept for thwe acceptor.
    // The handle can now safely connect to a different service and negotiate to obtain access to that state-handle.
    // Upon disposition the handle will destroy its memory and the state becomes inaccessible.
    // The distribution of a state handle for the purpose of moving connection keeps the single-state resposiilbity.
    //
    //
    // --------------------------------------------------------------------------------------------------------
    // DETAILS:
    //
    // Pairing 3.5.1 protocol defines two roles: INITIATOR & ACCEPTOR.
    // The PairingHandle implements the ACCEPTOR role as defined in the P3.5.1 protocol specification.
    // The invitation container is identified by its iid and rcid keyframe properies of the requestor that initiated invitation.
    //
    // The PairingHandle interacts with very few supporting classes.
    // Connection information from the discovery id is passed via the IExecutionTarget interface provided by API commands to the PairingHandle constructor.
    // Delgation is supported using the IExecutionTarget.
    // The PairingHandle interfaces closely with the Machinery and PolicyEngine.
    //
    // In addition to the state-machines, the two classes are being initiated by 
    // identity (UPN+DomainPath) & the container (IID+RCID).
    // The Machinery and PolicyEngine are reuqired to coordinate processing of the PairingHandle state-machines.
    //
    // The DigitalIdentity client and pairing are coordinated using the Invitation only.
    //
    // ------------------------------------------------------------------------------------------------
    // Overall conceptual design.
    //
    // The collected interface supports a number of scenarios:
    // - Use of PairingHandle object to support the establishment of a mobile connection
    // - Configuration of Pairing channel
    //
    //
    // USE OF PAIRING HANDLE
    //
    // The valid states differs based on the nature of the interaction.
    //
    // When Pairing is established:
    //    1) AWAITING INVITATION
    //    2) AWAITING TOKEN
    //    3) DISCOVERING
    //    4) AUTHENTICATING / DELEGATING
    //    5) AWAITING COMPLETION
    //    6) CONNECTED
    // 
    // When connection is "moved":
    //    1) CONFIGURING
    //    2) ENABLING
    //    3) AWAITING STATE)
    //    4) RETRIEVING STATE
    //    5) AWAITING COMPLETION
    //    6) CONNECTED)
    //
    // An "acceptor token" permits a request that Acceptor can handle because that token is for the exact same endpoint.
    //
    // --------------------------
    // Design (Original condition assumptions)
    //
    // State machine design:
    // 
    //   The design is based on the invitation machine. here are after considerations:
    // - On a single member instance the processing is independent
    // - Communication member uses SAD to communicate data
    // - The authentication part uses IIdentityLocator arguments to selet the identityProvider
    // - In the implementation presented here the authentication session is completed using iOpenID object
    //   - When authentication is successful, the DID authentication stage can proceed.
    // - After that SessionCommitment is needed to support the phasershift.
    // - Then CCS can commit to exchange the conexion, or do so in backround.
    //
    // A channel establishd with reference I.
    //  1. handle A
    //  2. Sends tokenA: this is obtained from TokenService
    //  3. Handle B receives C and records information needed to move sender
    //  4. Handle A receives: tokenURI from handle B. This is later used for OpenIdentity authentication.
    //  🗹 5. AwaitingToken: on AcceptorToken receiveds - evaluates the token:
    //       a. Perform the delegation of the http-request-message & delegates it to authentication stage.
    //         - Node2 connects: sends its internalTokenURI as OpenIdentity authentication selector.
    //          - TokenURI connects with Session Authentication Data stored at a storage-token.
    //          - Node3 obtains the storage
    //         If the credential authenticates the session, the iid and rcid are confirmed to be valid.
    //       b. Replace the session in the endpoint
    //         - Node1 sends its storage-token to Node2
    //         - Node2 records the storage-token as an hint hint may be used later.
    //         
    // 2. Concurrently with above the client performs:
    //    Initiator <-> BrowsePresence.NetworkLocator[] <-> Acceptor
    // It results with Invitation at Acceptor
    //
    //
    //PairingHandle is based on a properly initiated and formed SSL session.The establishment proceeds with a token-validation.
    //The validation provides the SessionAuthenticationData (SAD) that is used for authentication of the Invitation.
    //
    //The pairing needs to be tolerant to failures:
    //- Response to Authenticating command is provided by IdentityProviderPolicyController.
    //- The response is provided via method provided by the RPM invokdes Contine(ServiceControllerSelection).
    //- Pairing Controller should accept a response that can handle a faulted response too.
    //
    //
    internal abstract class PairingHandle0Z : PairingHandle06OpenIdentity
    {
        /// <summary>
        /// Top of the PairingHandle chain. It only passes the execution target down to the base
        /// classes.
        /// </summary>
        protected PairingHandle0Z(IExecutionTarget et)
            : base(et)
        {
        }
    }
}
