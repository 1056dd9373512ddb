/*
 * Lifecycle codes carried by InventoryStatusEventArgs.
 */
namespace DORLERIA.Collections.Inventory
	{
	public enum InventoryStatus
		{
		Undefined = 0,
		Ready = 1,
		Closing = 2,
		Closed = 3,
		}
	}
