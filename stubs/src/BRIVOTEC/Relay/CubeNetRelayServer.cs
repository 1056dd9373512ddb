// Stand-in for the CUBE.NET relay server, which is not in this repository and cannot be had. The
// project's own InternetNetworkAdapter is the relay: a listener on the given endpoint (also its
// public endpoint), an ACL that grants read and write to every authenticated peer, and Start; the
// adapter authenticates its peers, swaps routes and forwards frames between its connections.
// Started (README, "Stand-ins") from bin/Debug/net48 by
//   csharp -r:DRATAVELHostProgram.exe -e 'BRIVOTEC.Relay.CubeNetRelayServer.Run("127.0.0.1:4860");'
using System;
using System.Net;
using System.Threading;

using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Sockets;
using BRIVOTEC.Security;

namespace BRIVOTEC.Relay
{
    public static class CubeNetRelayServer
    {
        public static InternetNetworkAdapter Start(IPEndPoint endpoint)
        {
            var relay = new InternetNetworkAdapter { Tag = "relay" };
            new CubeNetACLParser().ParseText("read,write: public").Apply(relay.ACL);
            relay.Bind(endpoint, BindAction.Bind);
            // Its public endpoint goes to the peers, which publish their services through it.
            relay.Bind(endpoint, BindAction.Publish);
            relay.Start();
            return relay;
        }

        /// <summary>Starts the relay on "address:port" and serves until the process ends.</summary>
        public static void Run(string endpoint)
        {
            Common.ObjectFactorySetup.LoadAssemblies();
            Common.ObjectFactorySetup.LoadOwnAssembly();
            Common.ObjectFactorySetup.Install();
            Common.Logging.LogContext.Default.AddFollower(new Common.Logging.ConsoleLogFollower());

            var parts = endpoint.Split(':');
            var relay = Start(new IPEndPoint(IPAddress.Parse(parts[0]), int.Parse(parts[1])));
            Console.WriteLine($"relay {relay.LocalAddress} listening on {endpoint}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
