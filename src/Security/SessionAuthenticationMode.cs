/*
 * Session authentication levels: none, identify only, or impersonate.
 */
namespace Security
{
    public enum SessionAuthenticationMode
    {
        None,
        Identify,
        Impersonate
    }
}
