namespace DORLERIA.Collections.Data
{
    /// <summary>
    /// Snapshot of an entry's mount state, filled in by CollectionEntry.GetMountStatus.
    /// </summary>
    public class CollectionMountStatus
    {
        public int ID;
        public string CollectionURI;
        /// <summary>
        /// SHA-256 of the collection URI, so equal URIs always give equal keys.
        /// </summary>
        public byte[] CollectionKey;
        public string FileName; // = Return the full filename of the presentation, including folder path and presentation name.
        public bool HasManifest; // = derived from publication manifest.
        public bool IsApplication; // = derived from mount-parameters.
        public bool IsLocal;
        public bool IsHidden;
        public bool IsReplicated;
        public bool IsPersistent;
        public bool IsWritable;
        public string State;
        public string UserName;
    }
}
