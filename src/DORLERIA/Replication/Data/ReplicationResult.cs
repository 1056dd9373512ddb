/*
 * Summary of a replication push: target repository, latest timestamp, stream and attachment
 * counts, upload outcomes and decoded change-set publications.
 */
using DORLERIA.Streams.IO;
using System;
using System.Collections.Generic;

namespace DORLERIA.Replication.Data
{
    public class ReplicationResult
    {
        public List<ChangeSetPublication> Publications;
        public DateTime LastRTS;

        public int NumberOfStreams;
        public int NumberOfAttachments;

        public List<RepositoryUploadResult> UploadResults;
        public List<RepositoryUploadResult> UploadsMissingLSR;
        public string RepositoryURI;

        /// <summary>
        /// Null publications are ignored; the list is created on the first non-null one.
        /// </summary>
        public ReplicationResult WithPublication(ChangeSetPublication publication)
        {
            if (publication != null)
            {
                this.Publications = this.Publications ?? new List<ChangeSetPublication>();
                this.Publications.Add(publication);
            }
            return this;
        }
    }
}
