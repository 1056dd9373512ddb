/*
 * Event arguments wrapping a NotificationIndication; AnchorKey is read from the indication on
 * every access rather than stored, so a null indication fails there.
 */
using System;

using DRATAVEL.Data;

namespace DRATAVEL.Network
{
    public class CubeNotificationEventArgs : EventArgs
    {
        public byte[] AnchorKey => Indication.AnchorKey;

        public NotificationIndication Indication {get;}

        public CubeNotificationEventArgs(NotificationIndication indication)
            => Indication = indication;
    }
}
