/*
 * Lists every contingent the manager returns as a record set: a descriptor for
 * ContingentStatusResult, followed by a collection that converts each entry with the base class's
 * ConvertToStatusResult.
 */
using System;
using System.Threading.Tasks;
using BRIVOTEC.Consensus.Client.Operations;
using DRATAVEL.Serialization;
using CUBE4744.Monitoring.Abstract;
using CUBE4744.Monitoring.Data;
using System.Linq;
using BRIVOTEC.Contingent;
using BRIVOTEC.Consensus.Client;
using System.Collections.Generic;
using System.Data;
using QUASADEX.Database;

namespace CUBE4744.Monitoring.Operations
{
    internal class ContingentListing : ViewerOperation
    {
        protected override async Task Run()
        {
            var list = await ContingentManager.GetContingents();

            Results.Add(RecordSetDescriptorFactory.GetDescriptor(typeof(ContingentStatusResult)));
            Results.Add(ConvertToCollection(list));
        }
        


        private ContingentStatusCollection ConvertToCollection(IEnumerable<IContingentEntry> list)
        {
            var ret = new ContingentStatusCollection();

            // ToList runs the conversion at once, so the collection holds results rather than a
            // deferred query.
            ret.Items = list.Select(ConvertToStatusResult).ToList();
            
            return ret;
        }                      
    }
}
