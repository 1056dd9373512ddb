/*
 * Untyped record whose field values follow the descriptor's column order, as MIRecordSetConverter
 * fills them.
 */
using System.Collections.Generic;

namespace MIF.Data.RecordSets
{
	public class MIRecord
	{
		public List<object> Fields;

		public MIRecord()
		{

		}

		public MIRecord(List<object> argument)
		{
			this.Fields = argument;
		}
	}
}
