namespace Cube.Interface
{
    /// <summary>
    /// Tags an exception as raised by a provider, whatever its base class.
    /// </summary>
    public interface IProviderException
    {
    }
}
