/*
 * Abstract base for credential methods. It holds no state.
 */
namespace Security.Methods
{
    public abstract class CredentialMethod: SecurityMethod
    {
        protected CredentialMethod()
        {
        }
    }
}
