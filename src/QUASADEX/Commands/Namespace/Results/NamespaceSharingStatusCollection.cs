/*
 * Exposes a list of sharing statuses as records; Items is not initialized, so GetRecords returns
 * null until it is assigned.
 */
using System.Collections.Generic;

using Common;
using QUASADEX.Attributes;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
    public class NamespaceSharingStatusCollection : RecordSource<NamespaceSharingStatus>
	{
		public List< NamespaceSharingStatus> Items;

		/*****************************************************************************************/
		public override IEnumerable<object> GetRecords() { return Items; }
	}
}
