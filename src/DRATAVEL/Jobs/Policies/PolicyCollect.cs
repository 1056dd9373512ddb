/*
 * Job that runs the database's retention collection for the job's subject, finishing
 * synchronously.
 */
using System.Threading.Tasks;

namespace DRATAVEL.Jobs.Policies
{
    internal class PolicyCollect : ICUBE4453Job
    {
        public Task Execute(JobContext jc)
        {
            jc.Database.RetentionCollect(jc.Status.SubjectID);
            return Task.FromResult(0);
        }
    }
}
