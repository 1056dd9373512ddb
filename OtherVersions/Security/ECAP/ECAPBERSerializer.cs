/*
 * Serializes ECAP protocol objects with BER, using one type table built from ECAPNetworkTypeSet
 * and shared by all instances.
 */
using Serialization.BER;

namespace Security.ECAP
{
    class ECAPBERSerializer : BERSerializer, Interfaces.ISecurityProtocolSerializer
    {
        static BERSerializationTypeCollection _types = new BERSerializationTypeCollection( new ECAPNetworkTypeSet() );

        public ECAPBERSerializer() : base( _types )
        {
        }
    }
}
