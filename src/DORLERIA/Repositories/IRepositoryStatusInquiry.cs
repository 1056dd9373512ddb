/*
 * Fetches a session status asynchronously, and the actions list defaults to null.
 */
namespace DORLERIA.Repositories {
    using DORLERIA.Repositories.Data;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IRepositoryStatusInquiry {
        Task<RepositorySessionStatus> GetStatus(IEnumerable<string> actions = null);
    }
}
