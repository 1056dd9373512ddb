namespace DRATAVEL.Data
{
    /// <summary>
    /// Kind of a retained item.
    /// </summary>
    public enum RetentionKind
    {
        Anchor = 1,
        Attachment = 2
    }
}
