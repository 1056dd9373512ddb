/*
 * Abstract end of the namespace layer chain; it adds nothing to Namespace14Readiness.
 */
namespace DORLERIA.Namespaces.Implementation
{
    public abstract class Namespace1Z : Namespace14Readiness
    {
        protected Namespace1Z() { }
    }
}
