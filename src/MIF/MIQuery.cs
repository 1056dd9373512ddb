using Common;
using MIF.Abstract;
using MIF.Data;
using System.Collections.Generic;
using System.Linq;

namespace MIF
{
    ///<summary>Represents a query posted to metering data sources.</summary>
    public class MIQuery : MIPDU
    {
        public MIQuery()
        {
        }

        /// <summary>
        /// A null names array throws here.
        /// </summary>
        public MIQuery(params string[] names)
        {
            Path = names.Select(e => new MISegment(e)).ToList();
        }

        public MIQuery(IEnumerable<MISegment> path)
        {
            // A null path leaves Path null; WithSegment creates the list on demand.
            Path = path?.ToList() ?? null;
        }


        public List<MISegment> Path;

        ///<summary>Specifies the number of records to fetch.</summary>
        public int Fetch;

        public int Offset;

        public string Filter;

        ///<summary>Creates a nested query object.</summary>
        public MIQuery WithSegment(string name)
        {
            Path = Path ?? new List<MISegment>();

            Path.Add(new MISegment(name));

            return this;
        }
    }
}
