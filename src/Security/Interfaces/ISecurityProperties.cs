/*
 * Exposes the block size a protection operates on.
 */
namespace Security.Interfaces
{
    public interface ISecurityProperties
    {
        int BlockSize { get; }
    }
}
