/*
 * Prints a tagged debug report of the adapter's connections, headed by its local address and
 * string form, then returns an already-completed task because nothing is awaited.
 */
using BRIVOTEC.Utilities.Abstract;
using System.Threading.Tasks;

namespace BRIVOTEC.Utilities.Commands
{
    [AdapterCommand("c", "connections")]
    class ConnectionListingInstruction : Instruction
    {
        protected override Task ExecuteOverride()
        {
            Print($"D4851-01: CUBE adapter {Adapter.LocalAddress} [{Adapter}] connections:\n{CubeMifResultFormatter.ConnectionsToDebugString(Adapter)}");
            return Task.FromResult(0);
        }
    }
}
