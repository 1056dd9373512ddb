/*
 * Lists mounted collections for the "collection-listing" command. It shows either the collection
 * manager's current entries or, with "-m", the records read from the mount manager service.
 */
using DORLERIA.Collections;
using DORLERIA.Collections.Data;
using DORLERIA.Interfaces;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Data;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Shell.Abstract;

namespace DORLERIA.Shell.Model
{
    [CommandName("collection-listing", "lscol")]
    public class CollectionListingInstruction : InstructionModelAsync
    {
        public bool UseMountTable { get; set; }

        /// <summary>
        /// Accepts only "-m"; every other token, plain arguments included, throws.
        /// </summary>
        public static CollectionListingInstruction Parse(IEnumerable<string> tokens)
        {
            CollectionListingInstruction m = new CollectionListingInstruction();

            foreach (var t in tokens)
            {
                switch (t)
                {
                    case "-m":
                        m.UseMountTable = true;
                        break;

                    default:
                        throw new ArgumentException($"E4939-01: command switch {t.Quote()} was not supported.");
                }
            }

            return m;
        }

        public override async Task ExecuteAsync(IInstructionContext ic)
        {
            if (this.UseMountTable)
            {
                MountTableRecord[] mtab = await this.ExecuteMountTableListing(ic);

                ic.PrintMountTable(mtab);
            }
            else
            {
                List<ICollectionManagerEntry> entries = ic.Collections.Entries.ToList();

                // An empty list prints a hint to mount instead of an empty status table.
                if (entries.Count == 0)
                {
                    ic.Print($"M4336-24: no collections available, use mount command.");
                }
                else
                {
                    // Only each entry's Status is passed on for printing.
                    ic.PrintCollectionStatus(entries.Select(e => e.Status));
                }
            }
        }

        /// <summary>
        /// Passes a null query to ReadMountRecords. Throws NotSupportedException when the
        /// collection manager offers no IMountManager service.
        /// </summary>
        private async Task<MountTableRecord[]> ExecuteMountTableListing(IInstructionContext ic)
        {
            if (ic.Collections.TryGetService(out IMountManager mm))
            {
                return await mm.ReadMountRecords(null);
            }
            else
            {
                throw new NotSupportedException($"E4938-21: mount-manager unavailable.");
            }
        }
    }
}
