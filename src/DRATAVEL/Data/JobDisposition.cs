namespace DRATAVEL.Data
{
    /// <summary>
    /// Outcome of a job, as reported to the database.
    /// </summary>
    public enum JobDisposition
    {
        Success = 1,
        Error = 2
    }
}
