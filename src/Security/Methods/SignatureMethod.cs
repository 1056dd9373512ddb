/*
 * Abstract method category for signatures. Only subclasses can construct it.
 */
namespace Security.Methods
{
    public abstract class SignatureMethod: SecurityMethod
    {
        protected SignatureMethod()
        {
        }
    }
}
