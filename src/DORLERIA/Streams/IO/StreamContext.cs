/*
 * Declares the callback signature for download request events.
 */
namespace DORLERIA.Streams.IO {
    public delegate void DownloadRequestEventHandler(object sender, DownloadRequestEventArgs args);
}
