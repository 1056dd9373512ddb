using System.Collections.Generic;

using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Commands.Namespace.Results
{
	/*********************************************************************************************/
	public class VirtualObjectInfoCollection : RecordSource< VirtualObjectInfoResult>
	{
		/*****************************************************************************************/
		public VirtualObjectInfoResult[] Items;

		/*****************************************************************************************/
		public override IEnumerable<object> GetRecords() { return Items; }
	}
}
