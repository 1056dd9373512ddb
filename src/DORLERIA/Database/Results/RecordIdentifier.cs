namespace DORLERIA.Database.Results
{
    /// <summary>
    /// An identifier used when converting serialized data into its proper class and form.
    /// </summary>
    public enum RecordIdentifier
    {
        /// <summary>
        /// Indicates that the serialized data is from a <see cref="CollectionChangeRecord"/> object type.
        /// </summary>
        CollectionChangeRecord = 11,
        /// <summary>
        /// Indicates that the serialized data is from a <see cref="CollectionRecordRepository"/> object type.
        /// </summary>
        CollectionRepositoryRecord = 12
    }
}
