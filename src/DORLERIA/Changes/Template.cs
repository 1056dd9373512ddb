namespace DORLERIA.Changes
{
    /// <summary>
    /// Kind of a change. The lower-case names are the ones written to and read from change-set
    /// XML; the other names are those the callers use for the same kinds.
    /// </summary>
    public enum Template
    {
        invalid = 0,
        any,
        directory,
        file,
        delete,
        attribute,
        AttributeFile,
        Reference,
        Root,
        Namespace,
        Layer,

        Any = any,
        Unspecified = any,
        All = any,
        Change = any,
        Element = any,
        Original = any,
        Directory = directory,
        File = file,
        FILE = file,
        Stream = file,
        Regular = file,
        Binary = file,
        BlockLocation = file,
        Deleted = delete,
        Removal = delete,
        Remove = delete,
        DORLERIADelete = delete,
        Create = delete,
        Attribute = attribute,
        Folder = directory,
        Collection = Root,
    }
}
