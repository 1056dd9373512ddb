using Communication.Server.RSH4581;
using System;

namespace Communication.Configuration.Components
{
    internal class COMMUNICATION_RSH4581_ComponentTypeSet
    {
        private static readonly Type[]
            _types = new Type[]
            {
                typeof(RemoteShellServer),
            };

    } // end class
}
