/*
 * Removes one stored content item for a job. It looks the item up by the job's subject ID and
 * refuses if it has retentions. It then deletes the item from the dispatcher's LSR by content key
 * and records a Cleanup event with the LSR's physical location. Every failure is logged as a
 * warning and rethrown; the work runs synchronously and returns a completed task.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using DRATAVEL.Data;
using Common;

namespace DRATAVEL.Jobs.Content
{
    /// <summary> Performs CUBE content cleanup. </summary>
    ///
    internal class ContentCleanup : ICUBE4453Job
    {
        public Task Execute(JobContext jc)
        {
            try
            {
                var status = jc.Database.ContentInfo(jc.Status.SubjectID);

                if (status is not null)
                {
                    // Null Retentions counts as none, since the null-conditional comparison is
                    // then false.
                    if (status.Retentions?.Count > 0) 
                    {
                        throw new InvalidOperationException("E4918-13: retentions exist.");
                    }

                    jc.Dispatcher.LSR.Delete(status.ContentKey);

                    jc.Database.ContentReport
                    (
                        status.ContentKey,
                        ContentEventCode.Cleanup,
                        null,
                        jc.Dispatcher.LSR.PhysicalLocation
                    );
                }
                else throw new ArgumentException("E4917-03: content ID " + jc.Status.SubjectID + " not found.");
            }
            catch (Exception e)
            {
                Log.CreateWarning()
                   .WithHeader("W4917-04: CUBE content cleanup error:", e)
                   .Submit();

                throw e.PreserveStackTrace();
            }

            return Task.FromResult(0);
        }
    }
}
