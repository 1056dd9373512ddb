/*
 * A concrete synchronizer bound to a collection and a change-set store. It is named by its binding
 * attribute's path name or, without one, by the collection path followed by @ and the store
 * location in brackets. When loaded, it tells the collection's host before running the base loaded
 * handling.
 */
namespace DORLERIA.Synchronizers;

using DORLERIA.Synchronizers;

using System;

using Changes;
using Interfaces;
using Namespaces;

using Common;

internal class ControlledSynchronizer : Synchronizer03Namespace
{
    public override ISynchronizerCollection Collection { get; }

    public override IChangeSetStore Store { get; }

    public override string Name { get; }

    public sealed override IInterchange Interchange { get; }

    public sealed override AttributeName? BindingName { get; }

    public override object? Repository => Store;

    protected override TimerScheduler Scheduler { get; } = new();

    public ControlledSynchronizer(ISynchronizerCollection c, IChangeSetStore store, IInterchange interchange, AttributeName name)
    {
        Collection = c ?? throw new ArgumentNullException();
        Store = store ?? throw new ArgumentNullException();
        Interchange = interchange;
        BindingName = name;
        Name = name?.PathName ?? $"{c.Path.ToPath()}@[{store.Location}]";
    }

    protected override void OnLoaded()
    {
        // This is queued on the host before the base call logs the load and raises the Loaded
        // event.
        Collection.Host.QueueEvent(new SynchronizerLoadedEvent(this));
        base.OnLoaded();
    }
}
