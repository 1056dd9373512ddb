using System;

using BRIVOTEC.Security;

namespace BRIVOTEC.Network.Logical.Data
{
    /// <summary>
    /// Asks the handlers whether a network public key is trusted; accepted unless a handler rejects it.
    /// </summary>
    public class AddressValidationEventArgs : EventArgs
    {
        public AddressValidationEventArgs(CubeNetPublicKeyInfo key, string networkname)
        {
            PublicKey = key;
            NetworkName = networkname;
        }

        public CubeNetPublicKeyInfo PublicKey { get; }
        public string NetworkName { get; }
        public bool IsAccepted { get; private set; } = true;

        public void Accept() => IsAccepted = true;
        public void Reject() => IsAccepted = false;
    }

    /// <summary>
    /// Validation required, or result, delegate handler.
    /// </summary>
    public delegate void AddressValidationEventHandler(Object sender, AddressValidationEventArgs args);
}
