/*
 * Abstract namespace layer that adds the synchronizer-collection contract, an abstract ready flag,
 * and store-creation hooks. By default those hooks throw NotSupportedException, so a subclass must
 * override them before interchange attributes can be installed. It also defines ConnectStoreEvent,
 * which asks the namespace to attach a store at a name path.
 */
namespace DORLERIA.Namespaces.Implementation
{
    using Changes;
    using Interfaces;
    using Namespaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class Namespace10 : Namespace0Z, INamespaceWithSynchronizers
    {
        protected Namespace10()
        {
        }

        public abstract System.Boolean IsReady { get; }

        public abstract IEnumerable<ISynchronizerCollection> Synchronizers { get; }

        /// <summary>
        /// Implements the interface explicitly and forwards to the protected abstract method, so
        /// subclasses supply the behaviour while outside callers reach it through
        /// INamespaceWithSynchronizers.
        /// </summary>
        ISynchronizerCollection INamespaceWithSynchronizers.GetSynchronizerCollection(IEnumerable<String> path, System.Boolean createif) => GetSynchronizerCollection(path, createif);

        protected abstract ISynchronizerCollection GetSynchronizerCollection(IEnumerable<String> path, System.Boolean createif);

        protected virtual IEnumerable<IChangeSetStore> CreateStoresFromInterchange(IInterchange interchange) =>
            throw new NotSupportedException("Error E2029-01: namespace [" + this + "] does not support interchange.");

        protected virtual IChangeSetStore CreateChangeSetStore(IInterchange interchange) =>
            throw new NotSupportedException("E3584-23: namespace [" + this + "] does not support interchange.");

        /// <summary>
        /// Called by the synchronizer layer when the root collection reports loaded; the default
        /// does nothing.
        /// </summary>
        protected virtual void OnRootSynchronizerCollectionLoaded() { }

        /// <summary>
        /// Carries a store to connect, the path to attach it at, and optionally the interchange and
        /// attribute name that produced it.
        /// </summary>
        protected class ConnectStoreEvent : NamespaceEvent
        {
            public readonly IInterchange Interchange;
            public readonly AttributeName Name;
            public readonly IChangeSetStore Store;
            public readonly String[] Path;

            public ConnectStoreEvent(
                IChangeSetStore store,
                IEnumerable<String> path = null,
                IInterchange interchange = null,
                AttributeName name = null)
            {
                Store = store ?? throw new ArgumentNullException();
                // A null path becomes an empty array, meaning the root; ToArray copies the
                // sequence so later changes to the caller's sequence do not affect the event.
                Path = path?.ToArray() ?? new String[0];
                Interchange = interchange;
                Name = name;
            }

            public override String ToString() => base.ToString() + "(" + Store + ")";
        }
    }
}
