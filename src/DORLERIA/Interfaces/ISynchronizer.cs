/*
 * Describes one synchronizer: its owning collection, repository, names and URI, load state and
 * interchange. It also has a Loaded event and Start, Push and Stop, and it serves as an
 * IServiceProvider.
 */
namespace DORLERIA.Interfaces
{
    using DORLERIA.Changes;
    using DORLERIA.Interfaces;
    using System;

    public interface ISynchronizer : IServiceProvider
    {
        ISynchronizerCollection Collection { get; }
        Object Repository { get; }
        String Name { get; }
        String URI { get; }
        Boolean IsLoaded { get; }
        IInterchange Interchange { get; }
        AttributeName BindingName { get; }
        event EventHandler Loaded;
        void Start();
        void Push(ChangeSet cset);
        void Stop();
    }
}
