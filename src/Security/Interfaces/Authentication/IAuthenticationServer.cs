/*
 * Creates a protocol terminal that acts as server for the given realm.
 */
namespace Security.Interfaces.Authentication
{
    public interface IAuthenticationServer
    {
        ISecurityProtocolTerminal CreateServer( string realm );
    }
}
