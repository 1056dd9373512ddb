using System.Threading.Tasks;
using Security.Context;
using DORLERIA.Repositories.Data;
using static DORLERIA.Validation.RepositoryUriValidator;

namespace DORLERIA {
  public interface IRepositoryLocator: IRepository {
    /// <summary>
    /// host name (or its IP address) of a repository
    /// </summary>
    string HostName {get;}
    /// <summary>
    /// maximum content length of an inline (streamin) change
    /// </summary>
    int MaximumInlineContentLength { get; }
    /// <summary>
    /// Upper size of one fragment when content is split for transfer.
    /// </summary>
    int MaximumFragmentLength { get; }
    /// <summary>
    /// host name from the advertisement for this repository
    /// </summary>
    string SelectedLocation { get; }
    /// <summary>
    /// return a service interface to a repository
    /// </summary>
    void GetRepositoryService<T>(out T result, ISecurityContext security = null)
        where T: class;

    /// <summary>
    /// Security defaults to null. Any action names passed restrict which statuses are queried.
    /// </summary>
    Task<RepositorySessionStatus> GetStatus(ISecurityContext security=null,params string[] actions);

    /// <summary>
    /// A null propname leaves it to the implementation to pick the property it returns.
    /// </summary>
    Task<T> GetProperty<T>(ISecurityContext security,string propname=null);
    }
  }
