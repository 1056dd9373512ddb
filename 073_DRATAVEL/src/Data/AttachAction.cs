namespace DRATAVEL.Data
{
    /// <summary>
    /// What an attach does with an existing attachment.
    /// </summary>
    public enum AttachAction
    {
        None = 0,
        AttachOrStamp = 1,
        AttachOrReplace = 2,
        Detach = 3,
        Default = AttachOrStamp,
        Attach = AttachOrStamp,
        Create = AttachOrStamp
    }
}
