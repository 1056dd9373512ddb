/*
 * Holds one query reply, either record sets, nested replies from several sources, or an error
 * message, and offers chained builders for filling it.
 */
using Common;
using MIF.Abstract;
using MIF.Data;
using System.Collections.Generic;

namespace MIF
{
    public class MIResult : MIPDU
    {
        public string ContainerPath;

        public string ErrorMessage;

        public string Origin;

        public List<MIRecordSet> RecordSets;

        public List<MIResult> Results;

        public MIResult WithRecordSet(MIRecordSet rs)
        {
            // A null record set is ignored, so callers can pass optional sets without checking.
            if (rs != null)
            {
                RecordSets = RecordSets ?? new List<MIRecordSet>();
                RecordSets.Add(rs);
            }

            return this;
        }

        public MIResult WithErrorMessage(string message)
        {
            // A null message keeps the existing one rather than clearing it.
            ErrorMessage = message ?? ErrorMessage;
            return this;
        }

        public MIResult WithNestedResult(MIResult sourceresult)
        {
            Results = Results ?? new List<MIResult>();
            Results.Add(sourceresult);

            return this;
        }

        public MIResult WithNestedResults(IEnumerable<MIResult> sourceresults)
        {
            Results = Results ?? new List<MIResult>();
            // Each reply is appended in the order enumerated, after any results already present.
            Results.AddRange(sourceresults);

            return this;
        }
    }
}
