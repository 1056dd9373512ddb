/*
 * Event arguments and a handler delegate that report a change of InventoryStatus through the
 * read-only Code property.
 */
using System;

namespace DORLERIA.Collections.Inventory
	{
	public delegate void InventoryStatusEventHandler(object sender, InventoryStatusEventArgs args);


	public class InventoryStatusEventArgs : EventArgs
		{
		public InventoryStatus Code { get; }

		public InventoryStatusEventArgs(InventoryStatus code)
			{
			this.Code = code;
			}
		}
	
	}
