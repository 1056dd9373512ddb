/*
 * Declares the contract for a console that drives a network adapter, taking either interactive
 * input, one command line or pre-split arguments. It also declares the context a running command
 * receives: adapter, node, test names, output, remote calls, trace flags and test runs.
 */
using BRIVOTEC.Network;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BRIVOTEC.Utilities.Abstract
{
    public interface IAdapterConsole : IDisposable
    {
        INetworkAdapter Adapter { get; }

        void RunInteractive();

        bool RunCommandLine(string commandline);

        bool RunCommand(string[] arguments);
    }

    public interface IAdapterConsoleContext
    {
        INetworkAdapter Adapter { get; } 
        INetworkNode Node { get; } 

        IEnumerable<string> TestNames { get; }

        object ServiceContext { get; }

        void WriteOutputText(string text);

        Task<Message> RemoteCall(Message  request);

        /// <summary>
        /// When disable is true the named flag is turned off instead of on.
        /// </summary>
        void SetTraceFlag(string flag, bool disable = false);

        Task RunTest(string name);
    }
}
