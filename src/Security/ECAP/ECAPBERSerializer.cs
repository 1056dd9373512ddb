using Serialization.BER;

using Security.Interfaces;

namespace Security.ECAP
{
    /// <summary>
    /// Protocol serializer for serializing and deserializing ECAP protocol interactions.
    /// </summary>
    internal class ECAPBERSerializer : BERSerializer, ISecurityProtocolSerializer
    {
        public ECAPBERSerializer() : base(_types)
        {
        }

        /// <summary>
        /// The collection is static, so every instance shares the one built from
        /// ECAPNetworkTypeSet.
        /// </summary>
        private static BERSerializationTypeCollection _types = new BERSerializationTypeCollection(new ECAPNetworkTypeSet());
    }
}
