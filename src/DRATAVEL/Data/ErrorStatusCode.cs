namespace DRATAVEL.Data
{
    /// <summary>
    /// Error codes reported by the repository.
    /// </summary>
    public enum ErrorStatusCode
    {
        Unspecified = 0,
        AccessDenied = 1,
        BadSignature = 2,
        Default = Unspecified,
        NoError = Unspecified
    }
}
