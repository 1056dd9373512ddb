/*
 * Empty abstract base; only derived types can be constructed.
 */
namespace Security
{
    public abstract class SecurityMethod
    {
        protected SecurityMethod()
        {
        }
    }
}
