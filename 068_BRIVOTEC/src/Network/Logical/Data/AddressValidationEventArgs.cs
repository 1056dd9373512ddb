using System;

namespace BRIVOTEC.Network.Logical.Data
{
    /// <summary>
    /// Validation required, or result, delegate handler.
    /// </summary>
    public delegate void AddressValidationEventHandler(Object sender, AddressValidationEventArgs args);
}
