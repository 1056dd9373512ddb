/*
 * Requests the service status of local network addresses chosen by prefix. Each argument is
 * matched against the address manager's addresses by address string or network name. Every
 * distinct match is sent a status message, all concurrently, and the status code in each reply is
 * printed. When nothing matches, the service help topic is printed instead.
 */
namespace BRIVOTEC.Utilities.Commands
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Common;
    using BRIVOTEC.Components;
    using BRIVOTEC.Components.SocketProxy;
    using BRIVOTEC.Converters;
    using BRIVOTEC.MIF;
    using BRIVOTEC.Network;
    using BRIVOTEC.Network.Logical;
    using BRIVOTEC.Network.Logical.Messages;
    using BRIVOTEC.Network.Services.Abstract;
    using BRIVOTEC.Security;
    using BRIVOTEC.Utilities.Abstract;

    /// <summary>
    /// Requests a service status.
    /// </summary>
    [AdapterCommand("service", "ss")]
    internal class ServiceStatusInstruction : Instruction
    {
        /// <summary>
        /// List of network interface addresses.
        /// </summary>
        public List<string> Addresses { get; } = new List<string>();

        /// <summary>
        /// Parses the instruction argument list.
        /// </summary>
        /// <param name="arguments"></param>
        public static ServiceStatusInstruction Parse(string[] arguments)
        {
            var result = new ServiceStatusInstruction();

            if (arguments.Length > 1)
            {
                result.Addresses.AddRange(arguments.Skip(1));
            }

            return result;
        }

        /// <inheritdoc cref="Instruction.ExecuteOverride"/>
        protected override async Task ExecuteOverride()
        {
            // One argument can match several addresses, and Distinct stops an address matched by
            // several arguments from being queried twice.
            var lnas = this.Addresses.SelectMany(TryMatchAddress).Distinct();

            if (lnas.Any())
            {
                await Task.WhenAll(lnas.Select(this.TransactService));
            }
            else
            {
                this.PrintHelpTopic("service");
            }
        }

        private IEnumerable<NetworkAddress> TryMatchAddress(string argument)
        {
            // Dashes are removed before matching, so "12-34" is matched as "1234"; an argument
            // made only of dashes becomes empty and matches every address.
            argument = argument.Replace("-", "");
            return NetworkAddressManager.AM.Addresses.Where(
                a => IsAddressMatch(a, argument));
        }

        private bool IsAddressMatch(NetworkAddress a, string argument)
        {
            // Matching is a case-sensitive prefix test, first on the address string and then on
            // the network name.
            if (a.SAddress.StartsWith(argument))
            {
                return true;
            }
            
            // An address without a network name can match only through its address string.
            if (a.NetworkName?.StartsWith(argument) ?? false)
            {
                return true;
            }

            return false;
        }

        private async Task TransactService(NetworkAddress lna)
        {
            var ssmq = new ServiceStatusMessage()
            {
                Recipient = lna,
            };

            var response = await this.Context.RemoteCall(ssmq);

            // Any other reply, null included, is reported as a warning that names the queried
            // address.
            if (response is ServiceStatusMessage ssmr)
            {
                this.Print($"M5198-28: service status {ssmr.StatusCode} from {lna}.");
            }
            else
            {
                this.Print(LogSeverity.Warning, $"W5198-27: unexpected [{response}] from {lna}.");
            }
        }
    }
} 
