/*
 * Abstract method category for protection, with no members of its own.
 */
namespace Security.Methods
{
    public abstract class ProtectionMethod: SecurityMethod
    {
        protected ProtectionMethod()
        { }
    }
}
