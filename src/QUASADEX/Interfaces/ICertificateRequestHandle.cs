using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Exceptions;
using Security;
using Security.Interfaces;

namespace QUASADEX.Interfaces
{
/// <summary>
/// NewPrincipal holds the new identity only once processing is complete; RunProtocol runs
/// asynchronously.
/// </summary>
public interface ICertificateRequestHandle : IHandle, IObjectWithState
{
    // Authority connector description.
    IAuthorityConnector Connector{ get; }

    // Returns the new identity once processing is complete.
    IPrincipalHandle NewPrincipal { get; }

    // Protocol implementation
    ISecurityProtocolTerminal Protocol { get; }

    // Set the activation code for certificate request.
    void SetActivationCode(string code);

    // Run the protocol asynchronously.
    void RunProtocol(object argument);
}
}
