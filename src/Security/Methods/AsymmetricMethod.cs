/*
 * Abstract method category for asymmetric algorithms, with no members of its own.
 */
namespace Security.Methods
{
    public abstract class AsymmetricMethod: SecurityMethod
    {
        protected AsymmetricMethod()
        {
        }
    }
}
