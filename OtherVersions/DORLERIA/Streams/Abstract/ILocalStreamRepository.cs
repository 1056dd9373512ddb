using DORLERIA.Streams.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DORLERIA.Streams.Abstract
{
	public interface ILocalStreamRepository : IStreamRepository
	{
		/// <summary>
		/// Gets the name of the physical store related to this local stream repository.
		/// </summary>
		string PhysicalLocation { get; }

		/// <summary>
		/// 1. Opens source-file
		/// 2. Calculates content-key (for a file)
		/// 3. Calculates stream-key (from the file)
		/// 4. Moves/re-names stream to local-cache area
		/// </summary>
		CacheInstallResult InstallFile(byte[] streamkey, string filename);

		/// <summary>
		/// Installs a new file into the repo, returning the signature...
		/// </summary>
		Task<CacheInstallResult> InstallFileAsync(byte[] streamkey, string filename);

		/// <summary>
		/// Installs a new file into the repo, returning the signature...
		/// </summary>
		Task<CacheInstallResult> InstallStreamAsync(Stream source);

		/// <summary>
		/// Reads a stream from the local repository...
		/// </summary>
		Stream ReadFile(byte[] streamkey);

		/// <summary>
		/// Gives a path in the cache's temporary area for staging files before install.
		/// </summary>
		string GetTemporaryFile();

		/// <summary>
		/// Completes with whether an entry for the key was removed.
		/// </summary>
		Task<bool> Delete(byte[] streamkey);
	}
}
