/*
 * Prints every process on the local machine as its ID, right-aligned to eight characters, followed
 * by its process name, one line each.
 */
namespace BRIVOTEC.Utilities.Commands;

using System.Diagnostics;
using System.Threading.Tasks;
using BRIVOTEC.Utilities.Abstract;

/// <summary>
/// Lists all processes.
/// </summary>
[AdapterCommand("process-list", "ps")]
internal class ProcessListInstruction : Instruction
{
    /// <inheritdoc cref="Instruction.ExecuteOverride"/>
    protected override Task ExecuteOverride()
    {
        var processes = Process.GetProcesses();
        foreach (var process in processes)
        {
            this.Print($"[{process.Id,8}] {process.ProcessName}");
        }

        return Task.FromResult(0);
    }
}
