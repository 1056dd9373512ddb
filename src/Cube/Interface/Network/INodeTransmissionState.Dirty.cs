/*
 * Declares an IsDefect extension for INodeTransmissionState and an address; calling it throws
 * NotSupportedException.
 */
using Cube.Interface.Network;
using System;

namespace Cube.Interface.Network
{
    public static class INodeTransmissionStateExtensions
    {
        public static bool IsDefect(this INodeTransmissionState ts, Address address)
        {
            throw new NotSupportedException();
        }
    }
}
