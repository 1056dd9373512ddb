/*
 * Lists DAV server and binding interface types in a private static array that this class fixes at
 * type initialisation.
 */
using System;

namespace Communication.Configuration.Components
{
    class SERVER_DAV_ComponentTypeSet
    {
        private static readonly Type[] _types = new Type[]
        {
            typeof(Communication.Server.DAV.DAVPropRequest),
            typeof(Communication.Server.DAV.DAVHandler4330),
            typeof(Communication.Server.DAV.DAVObject),
            typeof(Communication.Interfaces.IDAVFileSystemBinding2),
        };
    }
}
