namespace DORLERIA.Database
{
    /// <summary>
    /// What a registered stream holds (the ContentClass of its replication record).
    /// </summary>
    public enum ContentClass
    {
        /// <summary>
        /// A serialized change set: attached to the publication with its change records.
        /// </summary>
        Serialization = 1,
    }
}
