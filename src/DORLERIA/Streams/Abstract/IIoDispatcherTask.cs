/*
 * Dispatcher tasks carry an IO context and a dispatched flag; Begin starts work, and SetComplete
 * reports completion with an exception argument.
 */
namespace DORLERIA.Streams.Abstract {
    using DORLERIA.Streams.IO;

    using System;

    public interface IIoDispatcherTask {
        bool WasDispatched { get; set; }

        bool IsIO { get; }

        IoContext CIO { get; set; }

        void Begin();

        void SetComplete(Exception error);
    }

    public interface IIoDispatcher {
        void Start(IIoDispatcherTask write);

        void Complete(IIoDispatcherTask write);
    }
}
