/*
 * Prints a tagged debug report of the adapter's routing table, formatted by
 * CubeMifResultFormatter, then returns an already-completed task since the work is synchronous.
 */
using BRIVOTEC.Utilities.Abstract;
using System.Threading.Tasks;

namespace BRIVOTEC.Utilities.Commands
{
    [AdapterCommand("r", "routes")]
    class RouteListingInstruction : Instruction
    {
        protected override Task ExecuteOverride()
        {
            Print($"D4851-02: CUBE adapter {Adapter.LocalAddress} [{Adapter}] routing table:\n{CubeMifResultFormatter.RoutesToDebugString(Adapter)}");
            return Task.FromResult(0);
        }
    }
}
