namespace DRATAVEL.Data
{
    /// <summary>
    /// A job to schedule.
    /// </summary>
    public class JobParameters
    {
        public string JobType;

        public int SubjectID;

        public string EncodedParameters;
    }
}
