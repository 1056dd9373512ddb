/*
 * Holds the DAVClient and DAVOptionsResult types in a private static readonly array inside an
 * internal class that declares no other members.
 */
using Communication.Client.DAV;
using Communication.Client.DAV.Data;
using System;

namespace Communication.Configuration.Components
{
    internal class COMMUNICATION_DAV_ComponentTypeSet
    {
        private static readonly Type[] _types = new Type[] {
            typeof(DAVClient),
            typeof(DAVOptionsResult),
        };
    }
}
