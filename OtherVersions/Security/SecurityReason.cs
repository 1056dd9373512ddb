/*
 * Empty abstract base; the protected constructor permits only derived instances.
 */
namespace Security
{
    public abstract class SecurityReason
    {
        protected SecurityReason()
        {
        }
    }
}
