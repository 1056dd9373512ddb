/*
 * Host event that carries the synchronizer collection it concerns in the read-only field C.
 */
namespace DORLERIA.Namespaces
{
    using DORLERIA.Interfaces;

    internal class CollectionEvent : SynchronizerHostEvent
    {
        public readonly ISynchronizerCollection C;

        public CollectionEvent(ISynchronizerCollection c)
        {
            C = c;
        }
    }
}
