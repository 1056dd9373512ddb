using Common;
using Communication.Server.FrontendProxy.Implementation;
using System;

namespace Communication.Server.FrontendProxy
{
    /// <summary>
    /// Defines basic implementation of a frontend proxy.
    /// </summary>
    [ObjectFactory(99)]
    public class BasicFrontendProxy : FrontendProxy0Z, Interfaces.IFrontendProxy
    {
        /// <summary>
        /// Composes the proxy from the layered FrontendProxy0x chain and exposes it through
        /// IFrontendProxy.
        /// </summary>
        public BasicFrontendProxy()
        {
        }
    }

    /// <summary>
    /// Defines a buffer for forwading TCP packages.
    /// </summary>
    public class ForwardBuffer
    {
        /// <summary>
        /// Shared array; Offset and Length mark the valid slice, so readers must not assume it
        /// starts at zero.
        /// </summary>
        public readonly byte[] Bytes;
        public readonly int Offset;
        public readonly int Length;

        public ForwardBuffer(byte[] bytes, int offset, int length)
        {
            Bytes = bytes;
            Offset = offset;
            Length = length;
        }
    }

    /// <summary>
    /// Maintains set of frontend proxy types.
    /// </summary>
    public class FrontendServerTypeSet
    {
        /// <summary>
        /// Lists the proxy implementations this set knows about; only BasicFrontendProxy so far.
        /// </summary>
        private static readonly Type[] _types = new Type[]
        {
            typeof(BasicFrontendProxy)
        };

        public FrontendServerTypeSet()
        {
        }
    }
}
