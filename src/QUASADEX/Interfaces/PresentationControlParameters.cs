/*
 * Carries a context plus dynamic package, data context and content reference.
 */
namespace QUASADEX.Interfaces
{
    public class PresentationControlParameters
    {
        public IExecutionContext EC;
        public dynamic Package;
        public dynamic DataContext;
        public dynamic ContentReference;
    }
}
