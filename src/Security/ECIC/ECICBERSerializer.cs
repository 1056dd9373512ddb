/*
 * BER serializer for ECIC certificate structures whose type table is built once from
 * ECICNetworkTypeSet. The static field is declared after the constructor but is still initialized
 * before any instance exists.
 */
namespace Security.ECIC
{
    /// <summary>
    /// Serializer for ECIC X509 security module.
    /// </summary>
    class ECICBERSerializer : global::Serialization.BER.BERSerializer, Interfaces.ISecurityProtocolSerializer
    {
        public ECICBERSerializer() : base( _types )
        {
        }

        static global::Serialization.BER.BERSerializationTypeCollection _types = new global::Serialization.BER.BERSerializationTypeCollection( new ECICNetworkTypeSet() );
    }
}
