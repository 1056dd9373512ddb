/*
 * Resolves service names through the remote peer. Each name becomes a lookup element, and all of
 * them go in a single status message sent through the instruction context. Each resolver element
 * in the reply is printed, and the adapter is bound to every resolved endpoint that has bindings.
 * Unresolved names and unexpected replies produce warnings.
 */
namespace BRIVOTEC.Utilities.Commands;

using Common;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Utilities.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Resolve service names.
/// </summary>
[AdapterCommand("lookup")]
internal class LookupServiceInstruction : Instruction
{
    /// <summary>
    /// Constructor
    /// </summary>
    public LookupServiceInstruction()
    {
        this.ServiceNames = new List<string>();
        // Lookups use a depth of 1 because Parse does not change this value.
        this.MaximumDepth = 1;
    }

    /// <summary>
    /// Service Names
    /// </summary>
    public List<string> ServiceNames { get; }

    /// <summary>
    /// Maximum number of indirections to fetch for each service name.
    /// </summary>
    public int MaximumDepth { get; set; }

    /// <summary>
    /// Parse
    /// </summary>
    /// <param name="arguments"></param>
    /// <returns></returns>
    public static LookupServiceInstruction Parse(string[] arguments)
    {
        var result = new LookupServiceInstruction();

        if (arguments.Length > 1)
        {
            // Every token after the command word is taken as a service name, including tokens that
            // start with a dash.
            result.ServiceNames.AddRange(arguments.Skip(1));
        }

        return result;
    }

    /// <inheritdoc cref="Instruction.ExecuteOverride"/>
    protected override async Task ExecuteOverride()
    {
        // All names go into one request, so the lookup takes a single remote round trip.
        var request = new NetworkStatusMessage()
            .WithContents(
                this.ServiceNames.Select(s =>
                    NetworkMessageFactory.CreateServiceLookup(s, this.MaximumDepth)));

        var response = await this.Context.RemoteCall(request);

        if (response is NetworkStatusMessage nesr)
        {
            foreach (var sre in nesr.Contents.OfType<ServiceResolverElement>())
            {
                // A null or empty endpoint list counts as unresolved and prints the element's
                // status code and error message.
                if (sre.Endpoints?.Any() ?? false)
                {
                    foreach (var sep in sre.Endpoints)
                    {
                        var bindings = sep.Bindings;
                        // Endpoints with bindings print one line per binding and are then bound;
                        // endpoints without bindings are only printed and are not bound.
                        if (bindings != null && bindings.Any())
                        {
                            foreach (var binding in bindings)
                            {
                                this.Print(
                                    $"D4851-11: {sre.ServiceName,-30} {sep.ServiceAddress} {binding.AdapterAddress} {sep.Origin} {binding.PhysicalEndpoints.ToSeparatorList()}");
                            }

                            // Binding happens once per endpoint, after all of its binding lines
                            // have been printed.
                            this.Adapter.Bind(sep, BindAction.Bind);
                        }
                        else
                        {
                            this.Print($"D4851-19: {sre.ServiceName} -> {sep.ServiceAddress}");
                        }
                    }
                }
                else
                {
                    this.Print(LogSeverity.Warning, $"D4851-19: {sre.ServiceName} ~> (unresolved: {sre.StatusCode}):\n{sre.ErrorMessage}");
                }
            }
        }
        else
        {
            // Any reply that is not a status message, null included, only produces a warning.
            this.Print(LogSeverity.Warning, $"W5198-26: message [{response}] unexpected.");
        }
    }
} 
