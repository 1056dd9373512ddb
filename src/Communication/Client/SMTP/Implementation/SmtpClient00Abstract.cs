namespace Communication.Client.SMTP.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;
    using Common;
    using Communication.Diagnostics;

    /// <summary>
    /// First layer of the SMTP client: the members the later layers share, and the states and
    /// events of its machine.
    /// </summary>
    public abstract class SmtpClient00Abstract : IDisposable
    {
        public bool ShowState = false;

        /// <summary>
        /// Read from the trace settings on every access, so changing the trace flags takes effect
        /// while running.
        /// </summary>
        public bool ShowEvents { get => ClassTrace.IsTraceEnabled(typeof(SmtpClientEventsTraceFlag)); }
        public bool ShowIO { get => ClassTrace.IsTraceEnabled(typeof(SmtpClientIOTraceFlag)); }

        public abstract string HostName { get; set; }
        public abstract int Port { get; set; }
        public abstract bool IsSecure { get; }
        public abstract ICollection<string> Capabilities { get; }
        public abstract IEnumerable<Exception> Errors { get; }

        protected abstract void ProcessWrite(WriteEvent e);
        protected abstract void ProcessReceive(ReceiveEvent e);
        protected abstract void ProcessConnectionClosed(ConnectionClosedEvent e);

        protected void Status(string message, params object[] data) => Log.CreateStatus().WithHeader($"[{this}] {message}").WithData(data).Submit();
        protected void Warning(string message, params object[] data) => Log.CreateWarning().WithHeader($"[{this}] {message}").WithData(data).Submit();
        protected void TraceAPI(string message) { if (ShowIO) Log.Debug("[{0,-30}] {1}", this, message); }

        /// <summary>
        /// Called once the TLS handshake has passed; the chain was already checked by the
        /// handshake, so this records which certificate the server showed.
        /// </summary>
        protected virtual void CheckServerCertificate(X509Certificate certificate) => Status($"M2204-25: SMTP client secure connection, server certificate [{certificate?.Subject}] [{certificate?.GetCertHashString()}].");

        protected abstract void Dispose(bool disposing);
        public void Dispose() => Dispose(true);

        // States of the client.
        protected abstract class StateBase
        {
            public override string ToString() => GetType().Name;
        }

        /// <summary>
        /// A state that wants a SentEvent each time a write completes.
        /// </summary>
        protected interface INotifyWriteCompletionRequested { }

        protected class Initial : StateBase { }
        protected class ResolvingHost : StateBase { }
        protected class ConnectingSocket : StateBase { }
        protected class Connected : StateBase { }
        /// <summary>
        /// Reads the server greeting.
        /// </summary>
        protected class ReadPrompt : StateBase { }
        /// <summary>
        /// EHLO was sent; the reply lines are the capabilities.
        /// </summary>
        protected class InquiryCapabilities : StateBase { }
        /// <summary>
        /// STARTTLS was sent; no read is started until TLS is set up.
        /// </summary>
        protected class EnableSecurity : StateBase { }
        /// <summary>
        /// Message content is being written.
        /// </summary>
        protected class Transmission : StateBase, INotifyWriteCompletionRequested { }
        protected class TerminatingAbnormally : StateBase { }
        protected class Closing : StateBase { }
        protected class Final : StateBase { }
        protected class Failed : StateBase
        {
            public readonly Exception Error;
            public Failed(Exception error) { Error = error; }
        }

        // Events processed by the client.
        protected abstract class SmtpClientEvent
        {
            public override string ToString() => GetType().Name;
        }

        protected abstract class SmtpClientWaitableEvent : WaitableEvent
        {
            public override string ToString() => GetType().Name;
        }

        protected abstract class AsyncResultEvent : SmtpClientEvent
        {
            public readonly IAsyncResult AR;
            protected AsyncResultEvent(IAsyncResult ar) { AR = ar; }
        }

        protected class ConnectEvent : SmtpClientWaitableEvent { }
        protected class CloseEvent : SmtpClientWaitableEvent { }
        protected class ResolveBeginEvent : SmtpClientEvent { }
        protected class ConnectionReadyEvent : SmtpClientEvent { }
        protected class ConnectionClosedEvent : SmtpClientEvent { }
        protected class SwitchToSecureEvent : SmtpClientEvent { }
        protected class SecurityEnabledEvent : SmtpClientEvent { }
        protected class ReceiveEvent : SmtpClientEvent { }
        protected class WriteEvent : SmtpClientEvent { }
        protected class SentEvent : SmtpClientEvent { }

        protected class ReadCompleteEvent : AsyncResultEvent
        {
            public ReadCompleteEvent(IAsyncResult ar) : base(ar) { }
        }

        protected class WriteCompleteEvent : AsyncResultEvent
        {
            public WriteCompleteEvent(IAsyncResult ar) : base(ar) { }
        }

        /// <summary>
        /// A complete server reply: its code and the text of its last line.
        /// </summary>
        protected class ResponseReceivedEvent : SmtpClientEvent
        {
            public readonly int Code;
            public readonly string Text;
            public ResponseReceivedEvent(int code, string text) { Code = code; Text = text; }
            public override string ToString() => $"{GetType().Name} {Code} {Text}";
        }

        protected class ErrorEvent : SmtpClientEvent
        {
            public readonly Exception Error;
            public ErrorEvent(Exception error) { Error = error; }
        }
    }
}
