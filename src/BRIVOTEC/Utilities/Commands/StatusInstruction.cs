/*
 * Prints a snapshot of the adapter: its address, then its bindings for the local, public and
 * default scopes, then its service catalog. Each binding gets its own line, and a scope with no
 * bindings prints nothing. A missing catalog is logged as an error, while a catalog with no names
 * prints nothing at all.
 */
using Common;
using Common.Logging;

using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Utilities.Abstract;
using Common.Statistics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRIVOTEC.Network.Logical.Data;

namespace BRIVOTEC.Utilities.Commands
{
    [AdapterCommand("status", "s")]
    public class StatusInstruction : Instruction
    {
        protected override Task ExecuteOverride()
        {
            Print($"M5181-15: CUBE.NET adapter {Adapter.LocalAddress.ToPrintableString()} [{Adapter}] status");

            PrintBindings("local", Adapter.GetAdapterBindings(BindScope.Local));
            PrintBindings("public", Adapter.GetAdapterBindings(BindScope.Public));
            PrintBindings("default", Adapter.GetAdapterBindings(BindScope.Default));

            // TryGetService tells an absent catalog, reported as an error below, apart from one
            // with no names.
            if (Adapter.TryGetService<IServiceCatalog>(out var catalog))
            {
                if (catalog.Names.Any())
                {
                    Print($"D4851-15: adapter [{Adapter}] service catalog:\n" + CubeMifResultFormatter.ServiceCatalogToDebugString(catalog));
                }
            }
            else
            {
                Print(LogSeverity.Error, $"D4851-15: adapter [{Adapter}] service catalog unavailable.");
            }

            return Task.FromResult(0);
        }

        private void PrintBindings(string kind, IEnumerable<AdapterData> bindings)
        {
            if (bindings.Any())
            {
                foreach (var binding in bindings)
                {
                    // The scope name is quoted and padded to 12 characters so the addresses line
                    // up. Each line shows whether the binding is local and lists its physical
                    // endpoints.
                    Print($"D5175-30: binding {kind.SQLIDQuote().PadRight(12)}{binding.AdapterAddress} {(binding.IsLocal ? "local " : "remote")} with {binding.PhysicalEndpoints.Count} endpoint(s): {binding.PhysicalEndpoints.ToSeparatorList()}");
                }
            }
        }

    }

}
