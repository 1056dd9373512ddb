/*
 * Exposes a StreamProtectOptions value for stream protection.
 */
namespace Security.Interfaces
{
    public interface IProtectionStreamOptions
    {
        StreamProtectOptions Options { get; }
    }
}
