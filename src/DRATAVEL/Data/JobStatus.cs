using System;

namespace DRATAVEL.Data
{
    /// <summary>
    /// A scheduled job.
    /// </summary>
    public class JobStatus
    {
        public int JobID;

        public string JobType;

        public int SubjectID;

        public DateTime DueTime;

        public string JobParameters;
    }
}
