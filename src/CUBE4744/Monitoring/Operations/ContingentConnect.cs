/*
 * Opens the contingent named in the request and returns its status as one result; the work is
 * synchronous, so Run hands back an already completed task.
 */
using System.Threading.Tasks;
using BRIVOTEC.Consensus.Client.Operations;
using DRATAVEL.Serialization;
using CUBE4744.Monitoring.Abstract;
using CUBE4744.Monitoring.Data;
using BRIVOTEC.Contingent;
using BRIVOTEC.Consensus.Client;
using QUASADEX.Database;

namespace CUBE4744.Monitoring.Operations
{
    internal class ContingentConnect : ViewerOperation
    {
        protected override Task Run()
        {
            IContingentEntry entry = ContingentManager.OpenContingent(this.Request.ContingentName);

            Results.Add(ConvertToStatusResult(entry));

            return Task.FromResult(0);
        }
        
    }
}
