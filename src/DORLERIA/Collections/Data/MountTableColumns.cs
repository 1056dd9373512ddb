namespace DORLERIA.Collections.Data
{
    /// <summary>
    /// Column names of the Mount table of MountManagerDataSet.
    /// </summary>
    public enum MountTableColumns
    {
        CollectionURI,
        MountPath,
        Repositories,
        MountMode,
        DisplayName,
        Description,
        ManifestKind,
        PublicationDate,
        FirstMounted
    }
}
