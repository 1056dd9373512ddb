namespace DRATAVEL.Data
{
    /// <summary>
    /// State of a backup; values are stored.
    /// </summary>
    public enum BackupDisposition
    {
        None = 0,
        Enabled = 1,
        Ready = 2,
        Completed = 3,
        Failed = 4
    }
}
