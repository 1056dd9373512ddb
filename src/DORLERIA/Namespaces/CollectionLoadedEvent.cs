/*
 * Event signalling that a collection has loaded; the namespace code acts only when it is the root
 * collection.
 */
namespace DORLERIA.Namespaces
{
    using DORLERIA.Interfaces;

    internal class CollectionLoadedEvent : CollectionEvent
    {
        public CollectionLoadedEvent(ISynchronizerCollection c) : base(c)
        {
        }
    }
}
