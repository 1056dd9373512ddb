/*
 * Returns the manifest summary of the contingent named in the request as a single result, or no
 * result at all when the contingent has no manifest.
 */
using System;
using System.Threading.Tasks;
using BRIVOTEC.Consensus.Client.Operations;
using DRATAVEL.Serialization;
using CUBE4744.Monitoring.Abstract;
using CUBE4744.Monitoring.Data;
using BRIVOTEC.Contingent;
using QUASADEX.Database;

namespace CUBE4744.Monitoring.Operations
{
    internal class ContingentOverviewOperation : ViewerOperation
    {
        protected override async Task Run()
        {
            IContingentEntry entry = ContingentManager.OpenContingent(Request.ContingentName);

            IContingentManifest manifest = await entry.GetManifestAsync();

            if (manifest != null)
            {
                Results.Add(ConvertManifest(manifest));
            }
        }

        private ContingentManifestResult ConvertManifest(IContingentManifest manifest)
        {
            var ret = new ContingentManifestResult();

            ret.ContingentName = manifest.ContingentName;
            // Without a display name the contingent name is shown; for example, a null DisplayName
            // with the name node1 gives node1.
            ret.DisplayName = manifest.DisplayName ?? manifest.ContingentName;
            // Actions receives the fixed label for manifests from MenuBuilder.
            ret.Actions = new MenuBuilder().GetActions(ret);

            return ret;
        }
    }
}
