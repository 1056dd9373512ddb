/*
 * Carries authentication fields as a message with the fixed type number 260 and formats it as a
 * short trace string.
 */
using System;

using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Network.Logical.Messages
{
    public class AuthenticationMessage : Message
    {
        public const ushort TypeID = 260;

        public AuthenticationAction Action;
        public CubeNetCertificate Certificate;
        public long SessionID;
        public AuthenticationStatus Status;
        public byte[] Nonce;
        public byte[] AuthData;
        public object ProtocolKind;

        public AuthenticationMessage()
        {
        }

        /// <summary>
        /// A null sender or recipient adds an empty segment, and IsRequest picks Q or R, so a
        /// request gives e.g. AUTH(a,b,Q,LNA).
        /// </summary>
        public override string ToString()
            => "AUTH(" + this.Sender?.ToString() + "," + this.Recipient?.ToString() + "," + (this.IsRequest ? "Q" : "R") + "," + this.Action.ToString() + ")";
    }
}
