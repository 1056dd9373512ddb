/*
 * Bit values for column options. None is zero and Hidden is 0x1.
 */
namespace MIF.Data.RecordSets
{
	public enum MIColumnFlags
	{
		None 	= 0x0000,
		Hidden 	= 0x0001
	}
}
