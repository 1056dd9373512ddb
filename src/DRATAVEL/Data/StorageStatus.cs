namespace DRATAVEL.Data
{
    /// <summary>
    /// Status record of the local storage.
    /// </summary>
    public class StorageStatus
    {
        public byte[] StorageKey;

        public string StorageName;
    }
}
