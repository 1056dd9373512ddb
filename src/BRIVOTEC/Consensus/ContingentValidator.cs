/*
 * Decides completeness from the member count alone: it is complete only when the count is at least
 * MinimumRedundancy plus one. For example, MinimumRedundancy 2 needs 3 members, and 2 members give
 * false.
 */
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Contingent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRIVOTEC.Consensus
{
    internal class ContingentValidator
    {
        public static bool IsContingentComplete(IContingentManifest manifest, IReadOnlyCollection<IContingentNodeMonitor> members)
        {
            Int32 numberOfUniqueSampledNodes;

            List<String> incompleteReasons = new List<String>();

            numberOfUniqueSampledNodes = members.Count;

            if (numberOfUniqueSampledNodes < manifest.MinimumRedundancy+1)
            {
                incompleteReasons.Add("M5232-06: insufficient number contingent-nodes.");
            }

            return !incompleteReasons.Any();
        }
    }
}
