namespace Cube.Interface.Performance
{
    /// <summary>
    /// Performance counter identifiers.
    /// </summary>
    /// 
    /// <remarks>
    /// The constructors of subclasses must be public for deserialization use.
    /// </remarks>
    /// 
    /// <seealso cref="ProviderAttachUpdateCounterIdentifier"/>
    public abstract class PerformanceCounterIdentifier
    {
        /// <summary>
        /// Protected so that only subclasses can be created. Subclasses need public parameterless
        /// constructors for deserialization.
        /// </summary>
        protected PerformanceCounterIdentifier() { }
    }

    /// <summary>
    /// Performance counter identifier for the counter ProviderAttachInsertCountRate.
    /// </summary>
    /// 
    /// <remarks>
    /// This class is used in .NET serialization, portable binary (UMOP) serialization and
    /// NBCompact binary serialization and therefore must consider deserialization to
    /// .NET classes.
    /// </remarks>
    public sealed class ProviderAttachInsertCounterIdentifier : PerformanceCounterIdentifier
    {
        /// <summary>
        /// Must stay public and parameterless, because the serializers named in the remarks create
        /// this type by reflection.
        /// </summary>
        public ProviderAttachInsertCounterIdentifier() { }
    }

    /// <summary>
    /// Performance counter identifier for the counter ProviderAttachUpdateCountRate.
    /// </summary>
    /// 
    /// <remarks>
    /// This class is used in .NET serialization, portable binary (UMOP) serialization and
    /// NBCompact binary serialization and therefore must consider deserialization to
    /// .NET classes.
    /// </remarks>
    public sealed class ProviderAttachUpdateCounterIdentifier : PerformanceCounterIdentifier
    {
        /// <summary>
        /// Must stay public and parameterless for the same deserialization reason.
        /// </summary>
        public ProviderAttachUpdateCounterIdentifier() { }
    }

    /// <summary>
    /// Performance counter identifier for the counter ProviderAttachErrorCountRate.
    /// 
    /// This class is used in .NET serialization, portable binary (UMOP) serialization and
    /// NBCompact binary serialization and therefore must consider deserialization to
    /// .NET classes.
    /// </summary>
    public sealed class ProviderAttachErrorCounterIdentifier : PerformanceCounterIdentifier
    {
        /// <summary>
        /// Must stay public and parameterless for the same deserialization reason.
        /// </summary>
        public ProviderAttachErrorCounterIdentifier() { }
    }
}
