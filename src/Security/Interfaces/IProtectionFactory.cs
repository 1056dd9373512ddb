/*
 * Builds message-level and stream-level protection objects from a tweak value and an optional
 * kind.
 */
namespace Security.Interfaces
{
    public interface IProtectionFactory
    {
        ISecurityProtocolProtection CreateProtocolProtection( object tweak, object kind = null);
        ISecurityStreamProtection CreateStreamProtection( object tweak, object kind = null );
    }
}
