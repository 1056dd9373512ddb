namespace DRATAVEL.Data
{
    /// <summary>
    /// Outcome of a job; an error message marks it failed.
    /// </summary>
    public class JobResult
    {
        public int JobID;

        public string ErrorMessage;
    }
}
