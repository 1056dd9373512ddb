using System;
using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// Jobs due at Timestamp.
    /// </summary>
    public class JobStatusCollection
    {
        public DateTime Timestamp;

        public List<JobStatus> Jobs;
    }
}
