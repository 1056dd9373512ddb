namespace DRATAVEL.Data
{
    /// <summary>
    /// HEAD response: whether the one key exists, or which keys of the set exist.
    /// </summary>
    public class HeadResponse
    {
        public bool Exists;

        public StreamKeySet KeysExisting;
    }
}
