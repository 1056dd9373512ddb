/*
 * Hands out repository access: locators by URI, stream repositories, readers, writers, the local
 * stream cache and an enumeration of locators.
 */
using System.Collections.Generic;
using Security.Context;
using DORLERIA.Repositories;
using DORLERIA.Streams;
using DORLERIA.Streams.Abstract;

namespace DORLERIA {
  [Common.ObjectFactory]
  public interface IRepositoryManager {
    ILocalStreamRepository LocalStreamCache { get; }
    IRepositoryLocator GetRepositoryLocator(string uri);
    IStreamRepository GetStreamRepository(IRepositoryLocator locator,ISecurityContext security=null);
    /// <summary>
    /// Differs from the previous overload only by taking a URI string instead of a locator; both
    /// default the security context to null.
    /// </summary>
    IStreamRepository GetStreamRepository(string uri,ISecurityContext security=null);
    IRepositoryWriter GetWriter(IRepositoryBindingSource rbs=null);
    IRepositoryReader GetReader();
    IEnumerable<IRepositoryLocator> GetRepositories();
    }
  }
