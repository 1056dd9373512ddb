/*
 * Event arguments carrying one inventory status code, set at construction and read-only
 * afterwards.
 */
using System;

namespace DORLERIA.Collections.Inventory
{
    public class InventoryStatusEventArgs : EventArgs
    {
        public InventoryStatus Code { get; }

        public InventoryStatusEventArgs(InventoryStatus code)
        {
            this.Code = code;
        }
    }
}
