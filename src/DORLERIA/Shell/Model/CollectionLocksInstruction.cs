/*
 * Gets lock entries from the context's collection manager and hands them to the context's printer,
 * with no parsing state carried into execution.
 */
using DORLERIA.Collections;
using DORLERIA.Collections.Data;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Data;
using DORLERIA.Shell.Abstract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORLERIA.Shell.Model
{
    /// <summary>
    /// Shows current collection locks. All tokens are ignored.
    /// </summary>
    [CommandName("collection-locks", "locks", "lockinfo")]
    internal class CollectionLocksInstruction : InstructionModelAsync
    {
        public static CollectionLocksInstruction Parse(IEnumerable<string> tokens)
        {
            CollectionLocksInstruction m = new CollectionLocksInstruction();

            return m;
        }

        public override Task ExecuteAsync(IInstructionContext ic)
        {
            IEnumerable<ILockEntry> locks = ic.Collections.GetLockEntries();

            ic.PrintLockEntries(locks);

            // All work runs synchronously, so an already completed Task<int> is returned as the
            // plain Task, and its value 0 is never read.
            return Task.FromResult(0);
        }
    }
}
