namespace DRATAVEL.Data
{
    /// <summary>
    /// HEAD request: one key (Parameters) or a key set (KeysToCheck).
    /// </summary>
    public class HeadRequest
    {
        public HeadParameters Parameters;

        public StreamKeySet KeysToCheck;
    }
}
