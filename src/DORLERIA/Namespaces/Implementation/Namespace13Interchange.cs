/*
 * Turns inserted attributes whose content is an IInterchange into store connections. The insert is
 * queued as an AttributeInsertEvent before the base handling runs. When that event is applied, the
 * interchange's location and anchor select or create a store binding through CreateChangeSetStore.
 * A ConnectStoreEvent is then queued unless the path already has a synchronizer.
 */
namespace DORLERIA.Namespaces.Implementation
{
    using DORLERIA.Changes;
    using DORLERIA.Extensions;
    using DORLERIA.Interfaces;
    using global::Common;
    using Namespaces;

    public abstract class Namespace13Interchange : Namespace12ChangeStores
    {
        public Namespace13Interchange() { }

        protected override void OnAttributeInsert(NamespaceEventArgs e)
        {
            Trace(ShowAttributes, "R3584-04: attribute " + e.Change.Name.Quote() + " insert in state [" + State + "] ...");

            QueueEvent(new AttributeInsertEvent(e));

            base.OnAttributeInsert(e);
        }

        protected override void OnApplyAttributeInsert(AttributeInsertEvent e)
        {
            base.OnApplyAttributeInsert(e);

            if (e.Change.Content is IInterchange intc)
            {
                InstallInterchange(e.Args.Path, e.Args.Name, intc);
            }
        }

        private void InstallInterchange(System.Collections.Generic.IEnumerable<System.String> path, AttributeName aname, IInterchange interchange)
        {
            // Example shape: location, then ":anchor:", then the anchor in base 32. Two
            // interchanges with the same location and anchor share one store.
            var key = interchange.Location + ":anchor:" + interchange.Anchor.ToBase32();

            var storeb = GetStoreBinding(key, () => CreateChangeSetStore(interchange));

            // This check only avoids a redundant event; ConnectStoreSynchronous checks again
            // before creating anything.
            if (!storeb.Synchronizers.ContainsKey(path.ToPath()))
            {
                QueueEvent(new ConnectStoreEvent(storeb.Store, path, interchange, aname));
            }
        }
    }
}
