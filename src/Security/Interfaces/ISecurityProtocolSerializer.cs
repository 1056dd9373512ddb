/*
 * Converts protocol message objects to bytes and back again.
 */
namespace Security.Interfaces
{
    public interface ISecurityProtocolSerializer
    {
        byte[] Serialize( object m );
        object Deserialize( byte[] buffer );
    }
}
