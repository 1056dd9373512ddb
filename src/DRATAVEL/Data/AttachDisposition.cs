namespace DRATAVEL.Data
{
    /// <summary>
    /// Outcome of one attachment.
    /// </summary>
    public enum AttachDisposition
    {
        Undefined = 0,
        NEW = 1,
        UPDATE = 2,
        BLOCK = 3,
        DENIED = 4,
        OTHER = 5,
        Unsuccessful = OTHER,
        Failed = OTHER,
        ErrorResponse = OTHER,
        Exceptional = OTHER,
        Reject = OTHER
    }
}
