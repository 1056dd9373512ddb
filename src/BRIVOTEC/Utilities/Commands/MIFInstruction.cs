/*
 * Handles the mif command: Parse collects action words, and ExecuteOverride maps each action to a
 * method and runs all of them concurrently. Status reports whether a host service is registered.
 * Host and Client create and start their component only when the component registry has none.
 * Enable creates, starts and enables a presenter. All lookups go through the shared component
 * registry, so repeated runs reuse the components that an earlier run registered.
 */
namespace BRIVOTEC.Utilities.Commands;

using Common;
using BRIVOTEC.Infrastructure;
using BRIVOTEC.MIF;
using BRIVOTEC.MIF.Abstract;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Services.Abstract;
using BRIVOTEC.Utilities.Abstract;
using global::MIF.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Operates the MIF service components.
/// </summary>
[AdapterCommand("mif")]
internal class MifInstruction : Instruction
{
    /// <summary>
    /// Constructor
    /// </summary>
    public MifInstruction()
    {
    }

    /// <summary>
    /// Actions
    /// </summary>
    public List<string> Actions { get; } = new();

    /// <summary>
    /// Parse
    /// </summary>
    /// <param name="arguments"></param>
    /// <returns></returns>
    public static MifInstruction Parse(string[] arguments)
    {
        var state = 1;
        var result = new MifInstruction();
        foreach (var argument in arguments.Skip(1))
        {
            if (1 == state)
            {
                // This switch has only a default branch, so every dash-prefixed token throws.
                if (argument.StartsWith("-"))
                {
                    switch (argument)
                    {
                        default:
                            throw new ArgumentException(
                                $"E5177-04: option {argument.Quote()} was not supported.");
                    }
                }
                else
                {
                    result.Actions.Add(argument);
                }
            }
        }

        return result;
    }

    /// <inheritdoc cref="Instruction.ExecuteOverride"/>
    protected override async Task ExecuteOverride()
    {
        // Delegates are collected rather than started, so an unknown action throws before any
        // action begins.
        var tasks = new List<Func<Task>>();

        // With no action given, only the status report runs.
        if (!this.Actions.Any())
        {
            this.Actions.Add("status");
        }

        foreach (var action in this.Actions)
        {
            switch (action)
            {
                case "status":
                    tasks.Add(this.Status);
                    break;

                case "host":
                    tasks.Add(this.Host);
                    break;

                case "client":
                    tasks.Add(this.Client);
                    break;

                case "enable":
                    tasks.Add(this.Enable);
                    break;

                default:
                    throw new ArgumentException(
                        $"E5177-08: action was not supported.");
            }
        }

        // All selected actions are started together and awaited as a group; an action named twice
        // runs twice.
        await Task.WhenAll(tasks.Select(t => t()));
    }

    private Task Status()
    {
        var host_service = this.GetHostService();

        if (host_service != null)
        {
            this.Print($"M5177-06: MIF host at {host_service.Address}.");
        }
        else
        {
            this.Print($"M5177-06: MIF host is not enabled.");
        }

        return Task.FromResult(0);
    }

    private Task Enable()
    {
        CubeMifPresenter presenter = null;

        // CubeMifPresenter
        var mif_presenter_component = ComponentRegistry.Instance.GetComponents().OfType<CubeMifPresenter>();
        if (mif_presenter_component != null)
        {
            // Each successful call builds a new presenter, then starts it and enables it.
            presenter = new CubeMifPresenter();
            presenter.Start();
            presenter.Enable(true);

            var ule = new MILogCollector();
            var ups = new MIPerformanceStatistics();

            this.Print("M4118-02: MIF management information enabled.");
        }

        // return
        return Task.FromResult(0);
    }

    private async Task Host()
    {
        var host_service = this.GetHostService();

        // A new host is created and its startup awaited only when the registry holds no host
        // service.
        if (host_service == null)
        {
            host_service = new CubeMifHostService(this.Adapter);
            
            this.Print($"M5177-12: MIF host is starting ...");
            await host_service.Start();
        }
    }

    private Task Client()
    {
        var client = this.GetClient();

        // A new client is created and started only when no client is registered.
        if (client == null)
        {
            client = new CubeMifClient(this.Adapter);
            client.Start();
        }

        return Task.FromResult(0);
    }

    private CubeMifHostService GetHostService()
    {
        var hosts = ComponentRegistry.Instance.GetComponents().OfType<CubeMifHostService>();

        // Returns the first registered host service, or null when none is registered.
        return hosts.FirstOrDefault();
    }

    private ICubeMifClient GetClient()
    {
        var clients = ComponentRegistry.Instance.GetComponents().OfType<ICubeMifClient>();

        return clients.FirstOrDefault();
    }
} 
