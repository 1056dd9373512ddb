/*
 * Abstract method category for storage, with no members of its own.
 */
namespace Security.Methods
{
    public abstract class StorageMethod: SecurityMethod
    {
        protected StorageMethod()
        {
        }
    }
}
