/*
 * Carriers for chain reads, a position and a count, and for chain writes, a key, a locator and a
 * content type.
 */
using QUASADEX.Commands;

namespace QUASADEX.Interfaces
{
  public class ChainReadParameters
  {
    public long Position;
    public long Count;
  }

  public class ChainWriteParameters
  {
    public byte[]          ContentKey;
    public StreamLocator   Locator;
    public string          ContentType;
  }
}
