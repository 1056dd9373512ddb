/*
 * Numeric codes for column data types. Unspecified is 0, and the named types run from 1 to 10.
 */
namespace MIF.Data.RecordSets
{
	public enum MIDataType
	{
		Unspecified		= 0,
		MI_STRING		= 1,
		MI_INT32		= 2,
		MI_INT64		= 3,
		MI_DATETIME		= 4,
		MI_BINARY		= 5,
		MI_STRING_LIST	= 6,
		MI_BOOLEAN		= 7,
		MI_EXCEPTION	= 8,
		MI_DOUBLE		= 9,
		MI_TIMESPAN		= 10,
	}
}
