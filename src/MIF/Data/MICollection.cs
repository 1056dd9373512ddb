/*
 * Named collection entry. MIRecordSetFactory.CreateCollection puts instances of it into a record
 * set flagged Collection.
 */
using MIF.Data.Attributes;

namespace MIF.Data
{
	public class MICollection
	{
		[MICellTemplate("segment-name")]
		public string Name;

		public MICollection()
		{
		}

		public MICollection(string name)
		{
			this.Name = name;
		}

	}
}
