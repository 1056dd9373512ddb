using Common.Stateful;
using System;

namespace Communication.Server.RSH4581.Abstract
{
    public abstract class RemoteShellStatefulObject : StatefulObject
    {
        protected class Running : StateBase
        {

        } // end class

        protected class Failed : StateBase
        {
            public Exception Error { get; }

            public Failed(Exception error)
            {
                Error = error;

            } // end constructor

        } // end class

        protected class ErrorEvent : EventBase
        {
            public readonly Exception Error;

            public ErrorEvent(Exception ex)
            {
                Error = ex;
            } // end constructor

            public override string ToString()
            {
                return base.ToString() +
                    "(" + Error.GetType().Name + ")";
            } // end method

        } // end class

        protected class DisposeEvent : EventBase
        {
        } // end class

    } // end class
}
