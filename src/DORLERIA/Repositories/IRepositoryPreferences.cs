/*
 * Handles repository settings: they are queried in bulk or per locator, search repositories are
 * listed and prioritised, and single setting keys are written. Every member returns a task.
 */
namespace DORLERIA.Repositories {
    using DORLERIA;
    using DORLERIA.Repositories.Data;

    using System.Threading.Tasks;
    using Common;

    public interface IRepositoryPreferences {
        Task<RepositorySettings[]> GetSettings(RepositoryQuery query = null);

        Task<RepositorySettings> GetSettings(IRepositoryLocator repository);

        Task<IRepositoryLocator[]> GetSearchRepositories();

        Task Save();

        Task SetSearchPriority(IRepositoryLocator repository, int priority);

        Task WriteSettings(IRepositoryLocator repository, string settingkey, object value);

        Task Update(object argument);
    }
 }
