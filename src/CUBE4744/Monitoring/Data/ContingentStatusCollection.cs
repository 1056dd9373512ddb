/*
 * Exposes a list of contingent status rows as a record source. GetRecords returns Items itself, or
 * null while unset.
 */
using System.Collections.Generic;

using QUASADEX.Commands;

namespace CUBE4744.Monitoring.Data
{
	public class ContingentStatusCollection : RecordSource<CUBE4744.Monitoring.Data.ContingentStatusResult>
	{
		public List<ContingentStatusResult> Items;

		public override IEnumerable<object> GetRecords()
		{
			return this.Items;
		}
	}
}
