/*
 * Enumerates DAV lock types and lock scopes.
 */
namespace Communication.Interfaces.DAV
{
	#region enums
	public enum DAVLockType
	{
		write,
		transaction
	}

	public enum DAVLockScope
	{
		exclusive,
		shared,
		/// <summary>
		/// An alias that shares value 0 with exclusive.
		/// </summary>
		Exclusive = exclusive
	}
	#endregion
}
