namespace BRIVOTEC.Storage.Serialization
{
    /// <summary>
    /// The byte that opens a serialized storage command or result and names its type.
    /// </summary>
    public enum SerializationIdentifier : byte
    {
        PutCommand = 1,
        GetCommand,
        PutResult,
        GetResult
    }
}
