using DORLERIA.Repositories;
using DORLERIA.Streams;
using DORLERIA.Streams.Abstract;
using Common;
using Security.Context;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA
{
	[ObjectFactory]	
    public interface IRepositoryManager
    {
		/// <summary>
		/// The local cache shared by all repositories this manager hands out.
		/// </summary>
		ILocalStreamRepository LocalStreamCache { get; }

		/// <summary>
		/// Returns a new uri for a repo..
		/// </summary>
		IRepositoryLocator GetRepositoryLocator(string uri);

		/// <summary>
		/// Returns the stream-repository instance represented by the locator.
		/// </summary>
		IStreamRepository GetStreamRepository(IRepositoryLocator locator, ISecurityContext security = null);

		/// <summary>
		/// Returns a stream-repository from the specified URI.
		/// </summary>
		IStreamRepository GetStreamRepository(string uri, ISecurityContext security = null);

		/// <summary>
		/// Gets a write-task...
		/// </summary>
		IRepositoryWriter GetWriter(IRepositoryBindingSource rbs = null);

		/// <summary>
		/// Gets a read-task...
		/// </summary>
		IRepositoryReader GetReader();

		IEnumerable<IRepositoryLocator> GetRepositories();
	}
}
