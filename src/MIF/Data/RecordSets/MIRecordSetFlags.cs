/*
 * Bit values tested by MIRecordSet.IsSingleRecord and IsCollection.
 */
namespace MIF.Data.RecordSets
{
	public enum MIRecordSetFlags
	{
		None = 0x0000,
		SingleRecord = 0x0001,
		Collection = 0x0002
	}
}
