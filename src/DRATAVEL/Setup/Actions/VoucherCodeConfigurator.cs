/*
 * Runs a voucher-setup control instruction against the repository in a fresh instruction context,
 * sending the default voucher code from P.
 */
#region -- using --

using System.Threading.Tasks;

using DORLERIA.Repositories.Data;
using DORLERIA.Shell;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Model;

using Common;

using DRATAVEL.Configuration;
using DRATAVEL.Diagnostics;
using DRATAVEL.Setup.Abstract;

#endregion

namespace DRATAVEL.Setup.Actions
{
    internal class VoucherCodeConfigurator : ConfiguratorAction
    {
        protected override async Task ExecuteOverride()
        {
            using (IInstructionContextHolder ic = CreateIC())
            {
                RepositoryControlInstruction
                
                instruction = new RepositoryControlInstruction();
				instruction.Action = "voucher-setup";
				instruction.VoucherCode = P.VoucherCodeDefault;
				// These defaults apply only when P leaves the value null: capacity 1gby and quota
				// 1gb.
				instruction.CapacityRequested = P.CapacityDefault ?? "1gby";
				instruction.QuotaRequested = P.QuotaDefault ?? "1gb";
				instruction.Repository = Repository;

                await instruction.ExecuteAsync(ic);

				Trace(Verbose, $"M4995-19: voucher setup successful.");
            }
        }

    }
}
