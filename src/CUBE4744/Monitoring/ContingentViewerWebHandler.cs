/*
 * Serves the contingent viewer HTTP API as an asynchronous handler driven by the StatefulObject
 * event queue. BeginProcessRequest parses the request into a GetEvent or CallEvent, which doubles
 * as the IAsyncResult, queues it and returns it; EndProcessRequest waits on it. A POST body
 * carries a JSON ViewerRequest whose Action picks a ViewerOperation, and when that operation's
 * task ends OperationComplete writes a JSON CommandResult and completes the event. A GET path
 * names a contingent and a content item, which GetWork streams from the contingent's viewer.
 * Completing the event also runs the callback supplied to BeginProcessRequest.
 */
#pragma warning disable CS1591


using System;
using Common;
using System.Diagnostics;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using System.Web;
using Communication.Interfaces;
using Common.Stateful;
using System.Collections.Generic;
using BRIVOTEC.Consensus.Client;
using CUBE4744.Configuration;
using BRIVOTEC.Consensus.Client.Operations;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network;
using BRIVOTEC.Consensus.Client.Abstract;
using CUBE4744.Monitoring.Serialization;
using CUBE4744.Monitoring.Operations;
using CUBE4744.Monitoring.Data;
using BRIVOTEC.Contingent;
using QUASADEX.Converter;
using CUBE4744.Monitoring.Abstract;
using DRATAVEL.Serialization;
using CUBE4744.Simulation;
using QUASADEX.Commands;
using static CUBE4744.Monitoring.Operations.SimulatorStart;


namespace CUBE4744.Monitoring
{
    /// <summary>
    /// Asynchronous request handler for the contingent viewer API.
    /// </summary>
    public class ContingentViewerWebHandler : StatefulObject, Communication.Interfaces.IHttpAsyncHandler
    {
        /// <summary>
        /// Determines whether the handler is reused
        /// </summary>
        /// <returns>Boolean that determines whether the handler is reused</returns>
        public bool IsReusable => true;


        /// <summary>
        /// Each access goes to the static singleton, so all handlers share one manager.
        /// </summary>
        public CUBE4744ContingentManager CMM => CUBE4744ContingentManager.Instance;

        private ContingentViewerSerialization Serializer { get; }


        public ContingentViewerWebHandler()
        {
            this.Serializer = new ContingentViewerSerialization();

            this.AddHandler<CallEvent>(ProcessCall);
            this.AddHandler<GetEvent>(ProcessGet);
            
            CUBE4450Serializer.Initialize();
            // Constructing a handler turns on simulation for the shared manager, which affects
            // every user of CUBE4744ContingentManager.Instance and not only this handler.
            CUBE4744ContingentManager.Instance.EnableSimulator = true;
        }
        


        protected override bool ShowEvents => false;

        /// <summary>
        /// ShowCalls is a constant false, so TraceCall logs nothing; when enabled, an error raises
        /// the severity to Warning.
        /// </summary>
        protected bool ShowCalls => false;


        private void TraceCall(CallEvent e, string prefix, Exception error = null, object data = null)
        {
            if (ShowCalls)
            {
                Log.Create(error == null ? LogSeverity.Information : LogSeverity.Warning)
                    .WithHeader("[{0,-30}] M4777-16: CUBE viewer {1} {2,-20} {3,-6} {4}", this, prefix, e.Operation?.ToString()?.SQLIDQuote(), e.Context.Request.HttpMethod, error?.Message)
                    .WithExceptionData(error)
                    .WithFormattedData(data)
                    .Submit();
            }
        }


        /// <summary>
        /// Parsing is synchronous, so an unsupported method, a rejected path segment or an
        /// unreadable POST body throws from this call and no event is queued.
        /// </summary>
        public IAsyncResult BeginProcessRequest(HttpContextBase context, AsyncCallback cb, object extraData)
        {
            var appc = ParseRequest(context);

            appc.AsyncState = extraData;

            if (cb != null)
            {
                // The callback receives the event itself as the IAsyncResult when the event
                // completes.
                appc.OnComplete += (sender, args) =>
                {
                    cb(appc);
                };
            }

            this.QueueEvent<ContextEvent>(appc);

            return appc;
        }

        public void EndProcessRequest(IAsyncResult result)
        {
            if (result is ContextEvent e)
            {
                // Blocks until the event has been completed by ProcessCall, OperationComplete,
                // ProcessGet or GetWork.
                e.WaitAndValidate();
            }
            else
            {
                throw new ArgumentException("E4777-04: context event expected.");
            }
        }
        
        #region processors

        private void ProcessCall(CallEvent e)
        {
            // posted means the operation was started and its continuation now completes the event;
            // otherwise the event is completed here with the creation error.
            bool posted = false;
            Exception error = null;

            try 
            {
                ViewerOperation viewer = e.Operation = OperationCreate(e);

                TraceCall(e, "====>", null, e.Request);

                // The continuation runs whether the operation succeeds or faults, so
                // OperationComplete answers the request in both cases.
                viewer.Start().ContinueWith(t => OperationComplete(e, t));

                posted = true;
            }
            catch (Exception pError)
            {
                error = pError.PruneToSignificant();

                this.Warning(true, "W4777-12: CUBE viewer POST failed:", error);
            }

            if (!posted) 
            {
                e.Complete(error);
            }
        }
            
        private void ProcessGet(GetEvent e)
        {
            bool gotten = false;
            Exception error = null;

            try 
            {
                // GetWork is not awaited; it completes the event itself, so gotten is set once the
                // call has returned a task, and only an exception thrown before that is completed
                // here.
                GetWork(e);

                gotten = true;
            }
            catch (Exception pError)
            {
                error = pError.PruneToSignificant();

                this.Warning(true, "W4783-09: CUBE viewer GET failed:", error);
            }

            if (!gotten) 
            {
                e.Complete(error);
            }
        }

        #endregion
        #region call

        private ViewerOperation OperationCreate(CallEvent e)
        {
            ViewerOperation operation;
            
            // Each action string maps to one operation class; an unknown action throws, and
            // ProcessCall completes the event with that error without writing a JSON body.
            switch (e.Request.Action)
            {
                case "contingent-listing": operation = new ContingentListing(); break;
                case "contingent-connect": operation = new ContingentConnect(); break;
                case "contingent-overview": operation = new ContingentOverviewOperation(); break; 
                case "simulator-start": operation = new SimulatorStart(); break; 
                case "node-listing": operation = new NodeListingOperation(); break;
                case "connection-listing": operation = new ConnectionListingOperation(); break;
                default: throw new NotSupportedException("E4777-13: CUBE viewer action " + e.Request.Action.Quote() + " was not supported.");
            }

            operation.Request = e.Request;

            return operation;
        }
        
        private void OperationComplete(CallEvent e, Task t)
        {
            Exception error = null;
            var response = e.Context.Response;
            var operation = e.Operation;
            // Status starts as Success and stays so even when the operation faulted; the failure
            // is signalled by HasErrors and by an error item placed before any results.
            CommandResult result = new CommandResult { Status = CommandStatusCode.Success };
            
            try 
            {
                if (t.Exception != null)
                {
                    error = t.Exception.PruneToSignificant();
                    result.HasErrors = true;
                    result.Items.Add(CommonConverters.ErrorInfoConverter.GetErrorInfo(error));
                }

                // Whatever the operation added to Results before faulting is still returned, after
                // the error item.
                result.Items.AddRange(operation.Results);

                response.ContentType = "application/json";

                // Serialize closes the response output stream when it finishes, because leaveopen
                // defaults to false.
                this.Serializer.Serialize(result, response.OutputStream);

                TraceCall(e, "<====", error, result);
                // The operation's own error has been delivered in the JSON body, so the event
                // completes without error; only a failure while writing the response completes it
                // with an error.
                error = null;
            }
            catch (Exception pError)
            {
                error = pError.PruneToSignificant();
            }

            e.Complete(error);
        }

        #endregion
        #region get

        private async Task GetWork(GetEvent e)
        {
            Stream content = null;
            var response = e.Context.Response;
            Exception error = null;
            IContingentViewer viewer;
            IContentReader reader;

            try 
            {
                // With a contingent name, for example node1 from /api/node1/status.json, the
                // viewer for node1 is asked for content status in format .json, and its reader
                // writes straight into the response.
                if (e.ContingentName != null)
                {
                    viewer = CMM.GetViewer(e.ContingentName);

                    this.Trace(true, "M4783-12: CUBE viewer GET parameters:", ObjectDebugFormatter.ToDebugString(new { e.ContingentName, e.Format, e.Context.Request.Path }));

                    reader = await viewer.GetContentReader(e.ContentIdentifier, e.Format);
                                                            
                    response.ContentType = reader.ContentType;
                    await reader.Read(response.OutputStream);
                }
                else if (e.ContentIdentifier != null)
                {
                    throw new NotImplementedException("R4783-10: TODO: get general content");
                }
                else
                {
                    // A path with no segments other than api, such as /api, lands here and is
                    // answered with plain text.
                    response.ContentType = "text/plain";
                    response.Write("M4784-13: CUBE contingent viewer API ready.");
                }
            }
            catch (Exception pError)
            {
                error = pError.PruneToSignificant();

                this.Warning(true, "W4783-11: CUBE viewer GET failed: " + error.Message, error);
            }
            finally
            {
                content?.Dispose();
            }

            // Reached on success and on failure alike; a failure is logged and passed to the
            // event, and anything already written to the response is not undone.
            e.Complete(error);
        }
        
        #endregion
        #region request

        private ContextEvent ParseRequest(HttpContextBase context)
        {
            ContextEvent e;
            var hrequest = context.Request;

            switch (hrequest.HttpMethod)
            {
            case "GET":
                e = ParseGET(context);
                break;

            case "POST":
                e = ParsePOST(context);
                break;

            default: throw new NotSupportedException("E4777-09: CUBE viewer method unsupported.");
            }

            return e;
        }
        
        private ContextEvent ParsePOST(HttpContextBase context)
        {
            var e = new CallEvent(context);

            // Deserialize disposes its StreamReader, which closes the request input stream; the
            // JSON must name its type through $type, otherwise Json.NET returns a generic object
            // and the check below rejects it.
            object arg = Serializer.Deserialize(context.Request.InputStream);

            if (arg is ViewerRequest request)
            {
                e.Request = request;
            }
            else throw new NotSupportedException("E4777-09: CUBE viewer argument [" + arg + "] unsupported.");

            return e;
        }

        private ContextEvent ParseGET(HttpContextBase context)
        {
            var e = new GetEvent(context);
            // Example: /api/node1/status.json splits into api, node1 and status.json; api is
            // skipped, node1 must pass ValidateHostName and becomes ContingentName, and
            // status.json yields ContentIdentifier status and Format .json, dot included.
            var segments = context.Request.Path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string seg in segments)
            {
                if (seg == "api") { continue; }

                // Each segment after the contingent name overwrites the content fields, so only
                // the last one counts.
                if (e.ContingentName != null)
                {
                    e.ContentIdentifier = Path.GetFileNameWithoutExtension(seg);
                    e.Format = Path.GetExtension(seg);
                }
                else if (NameValidation.ValidateHostName(seg))
                {
                    e.ContingentName = seg;
                }
                else 
                {
                    // A first non-api segment that is not a valid host name rejects the whole
                    // request.
                    throw new ArgumentException("E4783-08: segment " + seg.Quote() + " was not accepted.");
                }
            }

            return e;
        }
        #endregion

        /// <summary>
        /// Base for both request kinds and the IAsyncResult handed back to the host; Tag is set
        /// only by CallEvent.
        /// </summary>
        abstract class ContextEvent : WaitableEventAsyncResult
        {
            internal string Tag;

            public HttpContextBase Context { get; }


            public ContextEvent(HttpContextBase context) : base()
            {
                Context = context;
            }
        }


        class GetEvent : ContextEvent
        {
            public string ContingentName;

            public string ContentIdentifier;

            public string Format;


            public GetEvent(HttpContextBase context) : base(context) { }
        }

        class CallEvent : ContextEvent
        {
            public ViewerOperation Operation { get; set; }

            public ViewerRequest Request { get; set; }


            public CallEvent(HttpContextBase context) : base(context)
            {
                // ParsePOST replaces this default with the deserialized request.
                this.Request = new ViewerRequest();
                // Tag combines method and path, for example POST /api.
                this.Tag = Context.Request.HttpMethod + " " + Context.Request.Path;
            }

            public override string ToString() => GetType().Name;
        }
    }
}
