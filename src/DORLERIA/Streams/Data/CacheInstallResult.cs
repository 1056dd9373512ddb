/*
 * Reports a stream key, whether it was installed, and a container URI.
 */
namespace DORLERIA.Streams.Data
{
  public class CacheInstallResult
  {
    public byte[] StreamKey;

    public bool WasInstalled;

    public string ContainerURI;
  }
}
