/*
 * Implements `WriteObject` by tracing the argument and passing it to `OnWriteObject` directly on
 * the caller's thread, without queuing an event on the state machine.
 */
namespace DORLERIA.Implementation.FileStore
    {
    using Common;
    using Common.Diagnostics;

    public abstract class FileStore05Writing
        : FileStore04Streams
        {
        public override void WriteObject( object argument )
            {
            this.TraceWrite( argument );
            this.OnWriteObject( argument );
            }

        }
    }
