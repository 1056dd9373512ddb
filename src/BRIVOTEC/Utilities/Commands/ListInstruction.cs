/*
 * Implements the list command, which prints diagnostic collections such as addresses, sessions,
 * adapters, components, connections, message contexts and routes. Parse turns a shorthand command
 * word into a collection name and adds any further non-option tokens as collection names. It also
 * sets the all-adapters flag when asked. ExecuteOverride then sends each name in Items to a
 * printing method that reads from the component registry, the address manager or the adapters. The
 * all-adapters flag only affects the connections and routes listings; the sessions and message
 * listings always cover every registered adapter.
 */
namespace BRIVOTEC.Utilities.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using Common;
    using BRIVOTEC.Converters;
    using BRIVOTEC.Infrastructure;
    using BRIVOTEC.Network;
    using BRIVOTEC.Network.Abstract;
    using BRIVOTEC.Network.Diagnostics;
    using BRIVOTEC.Network.Logical;
    using BRIVOTEC.Network.Physical;
    using BRIVOTEC.Network.Services.Abstract;
    using BRIVOTEC.Security;
    using BRIVOTEC.Utilities.Abstract;
    using INetworkNode = Network.INetworkNode;

    /// <summary>
    /// Prints the requested collection entries.
    /// </summary>
    [AdapterCommand("list", "l", "lu", "lr", "lc", "ln", "lm")]
    internal class ListInstruction : Instruction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ListInstruction()
        {
        }

        /// <summary>
        /// Items
        /// </summary>
        public List<string> Items { get; } = new List<string>();

        /// <summary>
        /// All adapters.
        /// </summary>
        public IEnumerable<INetworkAdapter> AllAdapters =>
            ComponentRegistry.Instance.GetComponents().OfType<INetworkAdapter>();

        /// <summary>
        /// For All Adapters
        /// </summary>
        public bool ForAllAdapters { get; set; }

        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="arguments"></param>
        public static ListInstruction Parse(string[] arguments)
        {
            var result = new ListInstruction();

            // The first argument is the command word. The shorthands "lu", "lc", "lm", "ln" and
            // "lr" add one collection name each, while "list" and "l" add none. For example, "lc
            // -a" yields Items ["connections"] with ForAllAdapters set.
            switch (arguments.FirstOrDefault())
            {
                case "lu":
                    result.Items.Add("components");
                    break;

                case "lc":
                    result.Items.Add("connections");
                    break;

                case "lm":
                    result.Items.Add("messages");
                    break;

                case "ln":
                    result.Items.Add("adapters");
                    break;

                case "lr":
                    result.Items.Add("routes");
                    break;
            }

            if (arguments.Length > 1)
            {
                foreach (var argument in arguments.Skip(1))
                {
                    // Only "-a" and "--all" are accepted as options; any other dash token throws,
                    // so the command never runs.
                    if (argument.StartsWith("-"))
                    {
                        switch (argument)
                        {
                            case "-a":
                            case "--all":
                                result.ForAllAdapters = true;
                                break;

                            default:
                                throw new ArgumentException(
                                    $"E5201-06: option {argument.Quote()} was not supported.");
                        }
                    }
                    else
                    {
                        // Plain tokens are added as collection names without checking them here;
                        // unknown names are reported later, during execution.
                        result.Items.Add(argument);
                    }
                }
            }

            return result;
        }

        /// <inheritdoc cref="Instruction.ExecuteOverride"/>
        protected override Task ExecuteOverride()
        {
            // With no collection requested, the list help topic is printed instead.
            if (!this.Items.Any())
            {
                this.Items.Add("help");
            }

            // Items are handled in the order given, each as a one-letter alias or a full name; a
            // repeated name is printed again.
            foreach (var item in this.Items)
            {
                switch (item)
                {
                    case "a":
                    case "addresses":
                        this.PrintAddressManagerAddresses();
                        break;

                    case "s":
                    case "sessions":
                        this.PrintAuthenticationSessions();
                        break;

                    case "n":
                    case "adapters":
                        this.PrintAdapters();
                        break;

                    case "u":
                    case "components":
                        this.PrintComponents();
                        break;

                    case "c":
                    case "connections":
                        this.PrintConnections();
                        break;

                    case "m":
                    case "messages":
                        this.PrintMessageContexts();
                        break;

                    case "r":
                    case "routes":
                        this.PrintRoutes();
                        break;

                    case "help":
                        this.PrintHelpTopic("list");
                        break;

                    // An unknown collection only logs a warning, so the remaining items are still
                    // printed.
                    default:
                        this.Print(LogSeverity.Warning,
                            $"## collection {item.Quote()} was not supported.");
                        break;

                }
            }

            return Task.FromResult(0);
        }

        private void PrintAddressManagerAddresses()
        {
            foreach (var address in NetworkAddressManager.AM.Addresses)
            {
                // An address with no public key counts as having no private key.
                var has_private_key = address.PublicKey?.HasPrivateKey ?? false;
                var has_certificate = address.Certificate != null;

                List<string> attributes = new List<string>();
                if (has_private_key) attributes.Add("private-key");
                if (has_certificate) attributes.Add("certificate");

                // Prints one pipe-separated row per address, with padded columns of 12, 40 and 26
                // characters so the rows line up. A missing network name or key identifier is
                // printed as an empty padded column.
                this.Print(
                    $"D5197-11: {address}|" +
                    $"{address.ToPrintableString().PadRight(12)}|" +
                    $"{(address.NetworkName ?? "").PadRight(40)}|" +
                    $"{(address.PublicKey?.KeyIdentifier?.To20String() ?? "").PadRight(26)}|" +
                    $"{attributes.ToSeparatorList()}"
                );
            }
        }

        private void PrintAuthenticationSessions()
        {
            foreach (var adapter in this.AllAdapters)
            {
                this.PrintAuthenticationSession(adapter);
            }
        }

        /// <summary>
        /// Builds one message per adapter: a header line and then one line per session, with each
        /// new line started before its entry so the text has no trailing newline.
        /// </summary>
        private void PrintAuthenticationSession(INetworkAdapter adapter)
        {
            var sb = new StringBuilder();

            // authentication -> sessions
            adapter.GetService<IAuthenticationManager>(out var am);
            
            sb.Append($"D5198-12: adapter {adapter.LocalAddress.ToPrintableString()} [{adapter}] authentication sessions:");

            // session list
            foreach (var session in am.Sessions)
            {
                sb.AppendLine();
                sb.AppendFormat("- {0}", session.SessionIdentifier.To7String());
                // "*" marks an authenticated session and "~" an unauthenticated one; ">" marks a
                // responder and "<" an initiator.
                sb.AppendFormat(" {0}{1} ", session.IsAuthenticated ? "*" : "~", session.IsResponder ? ">" : "<");
                sb.AppendFormat(" {0} {1,-12}", session.Origin, session.Origin.ToPrintableString());
                sb.AppendFormat(" {0} {1,-12}", session.Destination, session.Destination.ToPrintableString());
                // A missing remote credential or subject leaves this column blank, padded to 16
                // characters.
                sb.AppendFormat(" {0,-16}", session.Protocol.RemoteCredential?.Subject?.NetworkName);
                sb.AppendFormat(" {0}", session.GetType().Name.SQLIDQuote());
            }

            this.Print(sb.ToString());
        }

        private void PrintAdapters()
        {
            foreach (var adapter in this.AllAdapters)
            {
                // The ID is padded to four characters, and "*" marks the adapter this instruction
                // runs against.
                this.Print(
                    $"D5198-01: [{adapter.ID.ToString().PadLeft(4)}] {(adapter == this.Adapter ? "*" : " ")} {adapter.LocalAddress} {NetworkAddressConverter.ToDisplayString(adapter.LocalAddress)}");
            }
        }

        private void PrintComponents()
        {
            foreach (var component in ComponentRegistry.Instance.GetComponents())
            {
                var sb = new StringBuilder();

                sb.AppendFormat("D5177-10: component {0,-30}", component.ToString().SQLIDQuote());

                // Components that dispatch services also list each of their service nodes on
                // indented lines beneath the component line.
                if (component is IServiceDispatcher dispatcher)
                {
                    foreach (INetworkNode entry in dispatcher.GetServiceNodes())
                    {
                        sb.AppendLine();
                        sb.AppendFormat("  D5177-11: service {0,-30}", entry.ToString().SQLIDQuote());
                    }
                }

                this.Print(sb.ToString());
            }
        }

        private void PrintConnections()
        {
            // Without -a only the current adapter's connections are printed.
            if (this.ForAllAdapters)
            {
                foreach (var adapter in this.AllAdapters)
                {
                    this.PrintAdapterConnections(adapter);
                }
            }
            else
            {
                this.PrintAdapterConnections(this.Adapter);
            }
        }

        private void PrintAdapterConnections(INetworkAdapter adapter) =>
            this.Print(
                $"D4851-81: CUBE adapter {adapter.LocalAddress.ToPrintableString()} [{adapter}] connections:\n" +
                CubeMifResultFormatter.ConnectionsToDebugString(adapter));

        private void PrintRoutes()
        {
            // Without -a only the current adapter's routing table is printed.
            if (this.ForAllAdapters)
            {
                foreach (var adapter in
                         ComponentRegistry.Instance.GetComponents().OfType<INetworkAdapter>())
                {
                    this.PrintAdapterRoutes(adapter);
                }
            }
            else
            {
                this.PrintAdapterRoutes(this.Adapter);
            }
        }

        private void PrintAdapterRoutes(INetworkAdapter adapter) =>
            this.Print(
                $"D5198-02: CUBE.NET adapter {adapter.LocalAddress.ToPrintableString()} [{adapter}] routing table:\n" +
                $"{CubeMifResultFormatter.RoutesToDebugString(adapter)}\n");

        private void PrintMessageContexts()
        {
            // Counts contexts across all adapters, so the "no active messages" line appears only
            // when no adapter has any.
            var count = 0;
            var sb = new StringBuilder();

            sb.Append("D5205-08: message context listing:");

            // Only adapters that implement the diagnostics interface are listed; other adapters
            // are skipped without notice.
            var adapter_list = this.AllAdapters
                .OfType<INetworkAdapterDiagnostics>();

            foreach (var adapter in adapter_list)
            {
                var context_list = adapter.ActiveContexts;

                // Adapters with no active contexts get no section header.
                if (context_list.Any())
                {
                    sb.Append($"\nD5205-09: adapter [{adapter}] message context listing:");

                    foreach (var context in context_list)
                    {
                        sb.AppendFormat(
                            "\nD5205-10: ·" +
                            " context [{0,-24}]" +
                            " [{1,-16}]",
                            context.Message.GetType().Name, context.State);

                        // Relay messages also show their body after the state.
                        if (context.Message is RelayMessage relay_message)
                        {
                            sb.AppendFormat(
                                " {0}", relay_message.Body);
                        }

                        sb.Append($" [{context}]");

                        count++;
                    }
                }
            }

            if (count == 0)
            {
                sb.Append($"\nD5205-11: no active messages found.");
            }

            this.Print(sb.ToString());
        }
    }
} 
