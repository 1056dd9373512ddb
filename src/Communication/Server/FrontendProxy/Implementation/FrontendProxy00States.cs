using Common;
using Communication.Server.FrontendProxy.Abstract;

namespace Communication.Server.FrontendProxy.Implementation
{
    public abstract partial class FrontendProxy00
    {
        /// <summary>
        /// States are compared by type only; the classes hold no data.
        /// </summary>
        protected abstract class StateBase
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// The state before the first route is added; EnsureActive moves on from it.
        /// </summary>
        protected class Initial : StateBase
        {
            public Initial()
            {
            }
        }

        protected class Active : StateBase
        {
            public Active()
            {
            }
        }
    }
}
