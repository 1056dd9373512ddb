/*
 * Collects the endpoint strings and a verbose flag from the connect command's arguments. It then
 * asks the current adapter to connect to each endpoint and waits until every distinct endpoint has
 * appeared among the adapter's active endpoints. A set of still-pending endpoints is shared
 * between the loop and the wait callback, which removes entries as connections appear.
 */
namespace BRIVOTEC.Utilities.Commands;

using Common;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Utilities.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Connects to networks.
/// </summary>
[AdapterCommand("connect")]
internal class ConnectInstruction : Instruction
{
    /// <summary>
    /// Constructor
    /// </summary>
    public ConnectInstruction()
    { 
        this.Endpoints = new List<string>();
    }

    /// <summary>
    /// Endpoints
    /// </summary>
    public List<string> Endpoints { get; }

    /// <summary>
    /// Verbose
    /// </summary>
    public bool Verbose { get; set; }

    /// <summary>
    /// Parse
    /// </summary>
    /// <param name="arguments"></param>
    /// <returns></returns>
    public static ConnectInstruction Parse(string[] arguments)
    {
        var result = new ConnectInstruction();

        // Element 0 is the command word, so parsing starts at index 1; with only the command word
        // the endpoint list stays empty.
        if (arguments.Length > 1)
        {
            foreach (var argument in arguments.Skip(1))
            {
                // Any token starting with a dash is an option, and only "-v" is accepted; any
                // other option throws before anything connects.
                if (argument.StartsWith("-"))
                {
                    switch (argument)
                    {
                        case "-v":
                            result.Verbose = true;
                            break;

                        default:
                            throw new ArgumentException(
                                $"E5260-05: command option {argument.Quote()} was not supported.");
                    }
                }
                else
                {
                    // Other tokens become endpoints in the order given, and duplicates are kept.
                    result.Endpoints.Add(argument);
                }
            }
        }

        return result;
    }

    /// <inheritdoc cref="Instruction.ExecuteOverride"/>
    protected override async Task ExecuteOverride()
    {
        // The set removes duplicates, so an endpoint given twice only has to appear once before
        // the wait is satisfied.
        var pending = this.Endpoints.ToHashSet();

        foreach (var argument in this.Endpoints)
        {
            this.Print($"-- connecting to {argument} ...");

            this.Adapter.Bind(argument, BindAction.Connect);
        }

        // The callback returns true once no endpoint is pending; with no endpoints the set starts
        // empty, so it returns true on its first call.
        await this.Adapter.WaitForConnections(6.0,
            ncs =>
            {
                if (this.Verbose)
                {
                    this.Trace(true, LogSeverity.Information,
                        $"M5260-04: connection status ({ncs.ActiveConnections}):", ncs.ToDebugString());
                }

                foreach (var endpoint in ncs.ActiveEndpoints)
                {
                    pending.Remove(endpoint);
                }

                return pending.Count == 0;
            });
    }
} 
