/*
 * Exposes header and content reads to the connection context as callbacks: each call wraps the
 * caller's whole buffer in an event, queues it, and reports the byte count and any error when the
 * event completes.
 */
namespace Communication.Server.HTTP.Implementation.Response
{
    using System;
    using Abstract;

    public abstract class HttpResponse0Z : HttpResponse09Diagnostics, IHttpResponseToContext
    {
        void IHttpResponseToContext.ReadEncodedHeader(byte[] buffer, Action<int, Exception> callback)
        {
            ReadHeaderEvent e = new ReadHeaderEvent(buffer, 0, buffer.Length);
            // The callback runs when the event completes, which may be after this method has
            // returned if the read was parked.
            e.OnComplete += (object sender, EventArgs args) =>
            {
                callback(e.Result, e.Error);
            };
            this.QueueEvent(e);
        }

        void IHttpResponseToContext.ReadContent(byte[] buffer, Action<int, Exception> callback)
        {
            ReadContentEvent e = new ReadContentEvent(buffer, 0, buffer.Length);
            e.OnComplete += (object sender, EventArgs args) =>
            {
                callback(e.Result, e.Error);
            };
            this.QueueEvent(e);
        }
    }
}
