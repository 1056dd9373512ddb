/*
 * Exposes an array of chain block records as a record source. GetRecords returns Blocks itself, so
 * a null array is returned as null.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Chain
{
	public class ChainBlockCollection : RecordSource<QUASADEX.Commands.Chain.ChainBlockInfo>
	{
		public QUASADEX.Commands.Chain.ChainBlockInfo[] Blocks;

        public override System.Collections.Generic.IEnumerable<object> GetRecords() => this.Blocks;
	}
}
