/*
 * Collects repository locators via Add and returns them as a list.
 */
using DORLERIA.Repositories.Data;
namespace DORLERIA.Streams {
  public interface IRepositoryBindingSource {
    bool Add(IRepositoryLocator repository);
    RepositoryLocatorList GetRepositories();
    }
  }
