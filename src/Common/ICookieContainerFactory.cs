namespace Common
{
    /// <summary>
    /// Makes the cookie containers of a provider's web sessions.
    /// </summary>
    public interface ICookieContainerFactory
    {
    }
}
