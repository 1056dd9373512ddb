namespace DORLERIA.Namespaces;

/// <summary>
/// Types of event that can happen in the life of a namespace.
/// </summary>
public enum NamespaceEventCode
{
    Modified,

    Inserted,
    
    /// <summary>
    /// Pairs with the Completed event raised after a composite write.
    /// </summary>
    Completed,

    NotifyChange,

    NotifySource,

    AttributeSet,

    AttributeDelete,

    ManifestChanged,

    CollectionMounted,

    CollectionUnMounted,

    Persisted,

    PropertyChange,

    Insert = Inserted,

    Complete = Completed,

    ManifestChange = ManifestChanged,

    Mount = CollectionMounted,

    UnMount = CollectionUnMounted,
}

/// <summary>
/// Actions a namespace comparer can determine for an item.
/// </summary>
public enum NamespaceComparerActionCode
{
    /// <summary>
    /// Lower-case codes; none means no action was determined for the item.
    /// </summary>
    none,

    delete,

    pass,

    replace,

    update,

    skip,
}
