/*
 * Looks up a stored stream's length by its digest, synchronously.
 */
namespace DORLERIA.Repositories {
    public interface IStreamRepositoryStreamInfo {
        long GetStreamLength(byte[] digest);
    }
}
