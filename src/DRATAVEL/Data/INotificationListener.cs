using System;

using DRATAVEL.Network;

namespace DRATAVEL.Data
{
    /// <summary>
    /// Raised when an attachment was written under an anchor the listener subscribed to.
    /// </summary>
    public delegate void CubeNotificationEventHandler(object sender, CubeNotificationEventArgs e);

    /// <summary>
    /// Receives the notifications of a repository client until it is disposed or closed.
    /// </summary>
    public interface INotificationListener : IDisposable
    {
        event CubeNotificationEventHandler AnchorAttachment;

        event EventHandler Closed;
    }
}
