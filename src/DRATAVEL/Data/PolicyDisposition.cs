namespace DRATAVEL.Data
{
    /// <summary>
    /// State of a retention policy, as the database stores it.
    /// </summary>
    public enum PolicyDisposition
    {
    }
}
