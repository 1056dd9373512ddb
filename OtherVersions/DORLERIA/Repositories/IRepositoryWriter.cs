using DORLERIA;
using System.Linq;
using System.Threading.Tasks;

namespace DORLERIA.Repositories
{
	/// <summary>
	/// Provides the methods used to write a stream from a locator to one or more repositories.
	/// </summary>
	public interface IRepositoryWriter
	{
		/// <summary>
		/// Returns a new persistent locator; the locator passed in is not changed.
		/// </summary>
		IStreamLocator Write(IStreamLocator locator);

		/// <summary>
		/// Same contract as Write, without blocking.
		/// </summary>
		Task<IStreamLocator> WriteAsync(IStreamLocator locator);
	}
}
