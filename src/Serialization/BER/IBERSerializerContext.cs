namespace Serialization.BER
{
    /// <summary>
    /// Lets element descriptors serialize nested objects through the serializer that holds the
    /// type collection.
    /// </summary>
    public interface IBERSerializerContext
    {
        BERNode SerializeToNode(object value);

        object DeserializeFromNode(BERNode node);
    }
}
