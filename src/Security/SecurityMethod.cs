/*
 * Root of the method hierarchy. Its protected constructor means only subclasses can create
 * instances.
 */
using Security.Methods;
using Serialization;
namespace Security
{
    public abstract class SecurityMethod
    {
        protected SecurityMethod()
        {
        }
    }
}
