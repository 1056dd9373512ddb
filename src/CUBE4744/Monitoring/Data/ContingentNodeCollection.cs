/*
 * Exposes a list of node rows as a record source. GetRecords returns the list itself, or null
 * while Nodes is unset.
 */
using System.Collections.Generic;

using QUASADEX.Commands;

namespace CUBE4744.Monitoring.Data
{
	public class ContingentNodeCollection : RecordSource<CUBE4744.Monitoring.Data.ContingentNodeResult>
	{
		public List<ContingentNodeResult> Nodes;

		public override IEnumerable<object> GetRecords()
		{
			return this.Nodes;
		}
	}
}
