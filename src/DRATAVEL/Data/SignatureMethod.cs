namespace DRATAVEL.Data
{
    /// <summary>
    /// Attachment signature methods.
    /// </summary>
    public enum SignatureMethod
    {
        Default = 0,
        P4689 = 1
    }
}
