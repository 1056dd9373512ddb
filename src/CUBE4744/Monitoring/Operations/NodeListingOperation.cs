/*
 * Returns the nodes of the contingent named in the request, fetched through its viewer, as a
 * record set: the ContingentNodeResult descriptor first, then the collection the viewer produced.
 */
using System;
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
    internal class NodeListingOperation : ViewerOperation
    {
        protected override async Task Run()
        {
            IContingentEntry entry = ContingentManager.OpenContingent(Request.ContingentName);
            IContingentViewer viewer = entry.Viewer;

            ContingentNodeCollection result = await viewer.GetContingentNodes();

            Results.Add(RecordSetDescriptorFactory.GetDescriptor(typeof(ContingentNodeResult)));
            Results.Add(result);
        }
        
    }
}
