using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// A multiplex stream source that also reads without blocking.
    /// </summary>
    public interface IMultiplexStreamSourceAsync
    {
        Task<int> ReadAcquiredStreamAsync(long position, byte[] buffer, int offset, int count);
    }
}
