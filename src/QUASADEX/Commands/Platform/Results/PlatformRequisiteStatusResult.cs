/*
 * Requisite status results and their record source; GetRecords returns the Results list itself,
 * which starts empty. Each result records a requisite's identifier, state, implementation, a
 * double duration, and optional error or result objects.
 */
using System.Collections.Generic;


using Common;
using Common.Logging;

namespace QUASADEX.Commands.Platform.Results
{
    public class PlatformRequisiteStatusCollection : RecordSource<PlatformRequisiteStatusResult>
    {
        public override IEnumerable<object> GetRecords()
        {
            return Results;
        }

        public List<PlatformRequisiteStatusResult> Results = new List<PlatformRequisiteStatusResult>();
    }

    public class PlatformRequisiteStatusResult
    {
        public string Identifier; // Name

        public ObjectState State;

        public object Implementation;

        public double Duration; // Since first state change of the requisite

        public object Error;

        public object Result;
    }
}
