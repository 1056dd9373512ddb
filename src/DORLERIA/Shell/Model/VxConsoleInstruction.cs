/*
 * Starts an external interactive console. Parse ignores every token. ExecuteAsync loads an
 * assembly by name, resolves a type by its full name and creates it with its parameterless
 * constructor. It sets DefaultSchemeURI through dynamic binding and runs the interactive loop
 * synchronously, returning a completed task only after the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using DORLERIA.Collections;
using DORLERIA.Exceptions;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using DORLERIA.Streams;
using Common;
using Common.Data;
using Communication.Client.WebSocket;
using Communication.Monitoring;
using Security.Context;
using Security.Interfaces.Passwords;

namespace DORLERIA.Shell.Model
{
    [CommandName("vx-console", "vx")]
    internal class VxConsoleInstruction : InstructionModelAsync
    {
        public static VxConsoleInstruction Parse(IEnumerable<string> tokens)
        {
            return new VxConsoleInstruction();
        }

        public override Task ExecuteAsync(IInstructionContext ic)
        {
            Assembly.Load("vxcoin.console");
            var type = PartialTypeResolver.Resolve("VXCOIN.Utilities.VxShellWallet", (IEnumerable<Type>)null);
            // Members are bound at run time through dynamic, so a missing DefaultSchemeURI or
            // RunInteractive raises a RuntimeBinderException only when reached.
            dynamic wallet = Activator.CreateInstance(type);

            Trace(Verbose, "R5188-13: using console [" + wallet + "] ...");

            wallet.DefaultSchemeURI = "https://wallet-node.example/";
            wallet.RunInteractive();

            return Task.FromResult(0);
        }
    }
}
