using System.Threading.Tasks;
using DRATAVEL.Data;

namespace DRATAVEL.Jobs
{
    /// <summary> Interface for a CUBE job. </summary>
    /// 
    public interface ICUBE4453Job
    {
        /// <summary> Executes per-job operations. </summary>
        /// <param name="jc"> The job context. </param>
        /// 
        Task Execute(JobContext jc);
    }
}
