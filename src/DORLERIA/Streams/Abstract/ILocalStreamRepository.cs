/*
 * Extends a digest-keyed stream repository with local file work: a physical location, installing a
 * file under a stream key or a stream without one, reading and deleting by key, and temporary file
 * names. Install operations report a CacheInstallResult, and Delete reports success as a bool.
 */
using System.IO;
using System.Threading.Tasks;
using DORLERIA.Streams.Data;
namespace DORLERIA.Streams.Abstract {

  /// <summary>
  /// an independant stream repository that can do local IO services
  /// </summary>
  public interface ILocalStreamRepository: IStreamRepository, IRepository {
    string PhysicalLocation {
      get;
      }

    CacheInstallResult InstallFile(byte[] streamkey,string filename);
    Task<CacheInstallResult> InstallFileAsync(byte[] streamkey, string filename);
    Task<CacheInstallResult> InstallStreamAsync(Stream source);
    Stream ReadFile(byte[] streamkey);
    string GetTemporaryFile();
    Task<bool> Delete(byte[] streamkey);
    }
  }
