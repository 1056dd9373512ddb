using Communication.Diagnostics;
using Communication.Exceptions;
using Communication.Server.HTTP.Abstract;
using Common;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Web;

namespace Communication.Server.HTTP.Implementation.Response
{
    public abstract partial class HttpResponse00Abstract : HttpResponseBase, IHttpResponseToWriteStream
    {
        /// <summary>
        /// 65536 bytes, that is 64 KiB.
        /// </summary>
        protected const long DefaultChunkSize = 65536;

        internal IHttpContextToResponse C2R => (IHttpContextToResponse)Context;

        protected abstract HttpContextLocal Context { get; }

        protected abstract bool IsChunkedTransferEncodingSupported { get; }
        
        /// <summary>
        /// Guards state checks together with header and cookie changes, so a write cannot happen at
        /// the same moment as a state change.
        /// </summary>
        protected object StateLock { get; }

        protected abstract HttpLocalRequest Request { get; }

        protected abstract StateBase State { get; }

        protected abstract void TraceHeader(string header);

        internal abstract bool HasPendingContent();

        public HttpResponse00Abstract()
        {
            StateLock = new object();
        }

        protected int ID { get; }

        protected bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(HttpResponseEventsTraceFlag));

        protected bool ShowState => ClassTrace.IsTraceEnabled(typeof(HttpResponseStateTraceFlag));

        protected bool ShowSummary => Context.ShowSummary;

        protected bool ShowHeaders => Context.ShowHeaders;

        protected bool ShowIO => Context.ShowIO;

        public override string ToString() => GetType().Name + "(" + Context.ID + ", " + Request.LocalRequestID + ")";

        /// <summary>
        /// Calls are dropped at compile time unless VERBOSE is defined, so arguments must have no
        /// side effects that matter.
        /// </summary>
        [Conditional("VERBOSE")]
        protected void Trace(string message, params object[] data)
        {
            Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        protected void Warning(string message, params object[] data)
        {
            Log.CreateWarning().WithHeader(message).WithData(data).Submit();
        }

        /// <summary>
        /// Blocks the writing thread until the state machine has handled the fragment;
        /// WaitAndValidate passes back a failure raised there.
        /// </summary>
        void IHttpResponseToWriteStream.WriteContent(byte[] buffer, int offset, int count)
        {
            var e = QueueEvent(new WriteContentEvent(buffer, offset, count));
            e.WaitAndValidate();
        }

        /// <summary>
        /// Allows the response to add some text to the header. 
        /// </summary>
        protected virtual void OnComposeHeader(StringBuilder sb) { }

        /// <summary>
        /// Allows the response to clean up possible buffers etc.
        /// </summary>
        protected virtual void OnCleanup() { }

        protected abstract T QueueEvent<T>(T e);

        protected abstract class StateBase
        {
            public override string ToString() => GetType().Name;
        }

        /// <summary>
        /// Subclasses mark states where the response is going out; none of them lets headers be
        /// written.
        /// </summary>
        protected abstract class SendingState : StateBase { }

        /// <summary>
        /// Headers and cookies may be written only in states that implement IAllowHeaderWriting,
        /// which are Initial and ContentBuffering.
        /// </summary>
        protected class Initial : StateBase, IAllowHeaderWriting { }

        /// <summary>
        /// Collecting entire content to memory before sending response. The response
        /// can and will be sent with content length header.
        /// </summary>
        protected class ContentBuffering : StateBase, IAllowHeaderWriting, IAllowContentWriting { }

        /// <summary>
        /// Sending the response with all the content as one complete body.
        /// </summary>
        protected class SendBuffered : SendingState { }

        /// <summary>
        /// Sends a response that has no body.
        /// </summary>
        protected class SendEmptyContent : SendingState { }

        /// <summary>
        /// Sending a response where the response handler itself 
        /// writes the response content and the size of the content
        /// is not known in advance. The response will be sent as 
        /// chunked.
        /// </summary>
        protected class SendChunked : SendingState, IAllowContentWriting
        {
            /// <summary>
            /// Set once the handler has finished writing, so the chunked stream can be ended.
            /// </summary>
            public bool HandlerFinished = false;
        }

        /// <summary>
        /// All content and all data has been sent. Final actions
        /// might still exist.
        /// </summary>
        protected class SendCompleted : StateBase { }

        /// <summary>
        /// Completely done state.
        /// </summary>
        protected class Final : StateBase { }

        /// <summary>
        /// The state machine in this server handles following 
        /// type of <see cref="HttpResponseEvent"/> events. 
        /// </summary>
        protected abstract class HttpResponseEvent
        {
            public override string ToString() => GetType().Name;
        }

        /// <summary>
        /// General event for waitable events. 
        /// </summary>
        protected abstract class HttpResponseWaitableEvent : WaitableEvent
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// Write content fragment through this response.
        /// </summary>
        protected class WriteContentEvent : HttpResponseWaitableEvent
        {
            public readonly byte[] Buffer;

            public readonly int Offset;

            public readonly int Length;

            public WriteContentEvent(byte[] buffer, int offset, int length)
            {
                Buffer = buffer;
                Offset = offset;
                Length = length;
            }

            public override string ToString()
            {
                return base.ToString() + "(" + Length + ")";
            }
        }

        /// <summary>
        /// Once the handler is finished it will request write finish from
        /// response. The response will then either open HTTP stream for 
        /// sending response or will get all response content in one go.
        /// The last option is for example in custom built (error) 
        /// handlers. Either way the event is not acknowledged back.
        /// </summary>
        protected class WriteFinishEvent : HttpResponseEvent { }

        /// <summary>
        /// Handler is asking for header data. 
        /// </summary>
        protected class ReadHeaderEvent : HttpResponseWaitableEvent
        {
            public readonly byte[] Buffer;

            public readonly int Offset;

            public readonly int Length;

            /// <summary>
            /// Number of bytes copied into Buffer.
            /// </summary>
            public int Result;

            public ReadHeaderEvent(byte[] buffer, int offset, int length)
            {
                Buffer = buffer;
                Offset = offset;
                Length = length;
            }
        }

        /// <summary>
        /// Handler is asking for content. Response will send all the available
        /// content to the handler. Either return all request content
        /// or return a null or empty content. 
        /// </summary>
        protected class ReadContentEvent : HttpResponseWaitableEvent
        {
            public readonly byte[] Buffer;

            public readonly int Offset;

            public readonly int Length;

            /// <summary>
            /// Number of bytes copied into Buffer; zero means no content.
            /// </summary>
            public int Result;

            public ReadContentEvent(byte[] buffer, int offset, int length)
            {
                Buffer = buffer;
                Offset = offset;
                Length = length;
            }

            public override string ToString()
            {
                return base.ToString() + "(" + Length + ", " + Result + ")";
            }
        }

        /// <summary>
        /// Some event somewhere asked that this session is closed. 
        /// Events protocol might be broken, do not receive
        /// any more requests for this session.
        /// </summary>
        protected class CleanupEvent : HttpResponseEvent { }
    }
}
