/*
 * Declares the authority contract that CertificateAuthority implements. It covers validating a
 * subscriber name and deciding on, sending, checking and querying activation codes. It also covers
 * issuing a certificate, which returns extra bytes through s, and publishing encoded certificate
 * data, with every call receiving the protocol terminal context.
 */
using Security;
using Security.Interfaces;

namespace Security.Interfaces.Authorities
{
    public interface IPrincipalAuthority
    {
        string ValidateSubscriberName(ISecurityProtocolTerminal context, string name);
        bool IsActivationRequired(ISecurityProtocolTerminal context, string name);
        object SendActivationCode(ISecurityProtocolTerminal context, string name);
        bool ValidateActivationCode(ISecurityProtocolTerminal context, string ac);
        string QueryActivationCode(ISecurityProtocolTerminal context);
        ICertificate Issue(ISecurityProtocolTerminal context, string name, Key alpha, out byte[] s);
        void Publish(ISecurityProtocolTerminal context, byte[] certdata);
    }
}
