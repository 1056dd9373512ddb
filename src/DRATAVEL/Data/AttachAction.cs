namespace DRATAVEL.Data
{
    /// <summary>
    /// What an attach does with an existing attachment; an attach that names no action attaches
    /// or stamps.
    /// </summary>
    public enum AttachAction
    {
        AttachOrStamp = 0,
        AttachOrReplace = 1,
        Detach = 2,
        None = AttachOrStamp,
        Default = AttachOrStamp,
        Attach = AttachOrStamp,
        Create = AttachOrStamp
    }
}
