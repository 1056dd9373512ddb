/*
 * Opens a remote principal over the connector, then forwards key-store traffic to it. An
 * OpenRemoteEvent in the Initial state moves the handle to Connecting and runs Open on a
 * background task. Open asks the remote side for the requested name, loads the returned
 * certificate as the hosted principal and checks trust. It then builds the remoting terminal and
 * posts OpenCompleteEvent, which moves the state to Preparing, or OpenErrorEvent on failure. Open
 * waiters receive the error of the first ready state reached. Transact carries serialized remoting
 * requests as commands over the connector, and ReportIO logs each message when IO tracing is on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

using Common;
using Common.Tokenization;

using Security;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Serialization;

using QUASADEX.Security.Abstract;

using QUASADEX.Extensions;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;

using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Security.Principals;
using QUASADEX.Security.Remoting;

namespace QUASADEX.Security.Implementation.RemotePrincipal
{
    internal abstract class RemotePrincipalHandle202RemoteOpen : RemotePrincipalHandle201DeviceKeyStore,
        IRemotePrincipalTerminal, IRemotePrincipalToRemoting
    {
        /// <summary>
        /// Object reference returned by the remote open, set on the worker thread in Open.
        /// </summary>
        private ObjectReference _remotehandle;
        /// <summary>
        /// Null until Open loads the certificate, so Certificate is null and IsHosted is false
        /// before then.
        /// </summary>
        private ISecurityPrincipal _hostedprincipal;
        private IRemotePrincipalTerminal _terminal;                                   // device to host transmission (though might not be bi-directional)

        /// <summary>
        /// Open requests waiting for the handle to reach a ready state.
        /// </summary>
        private readonly WaitableEventQueue<OpenRemoteEvent> _openwaiters;

        public override ISecurityPrincipal HostedPrincipal => _hostedprincipal;
        protected override IRemotePrincipalTerminal Terminal => _terminal;

        protected RemotePrincipalHandle202RemoteOpen(IExecutionTarget et) : base(et)
        {
            _openwaiters = new WaitableEventQueue<OpenRemoteEvent>();

            AddHandler<OpenRemoteEvent>(ProcessOpenRemote);
            AddHandler<OpenCompleteEvent>(ProcessOpenComplete);
        }

        protected override void OnStateChanged(PrincipalState sold, PrincipalState snew)
        {
            base.OnStateChanged(sold, snew);

            // Any change into a ready state hands that state's error to the waiting open requests.
            if (State is ReadyPrincipalState rs)
                _openwaiters.Complete(rs.Error);
        }
        
        private void ProcessOpenRemote(OpenRemoteEvent e)
        {
            Exception exception = null;
            Boolean waiting = false;

            try
            {
                // Only an open from Initial proceeds. The state moves to Connecting before the
                // task starts, so a second OpenRemoteEvent fails at once with E3085-08 instead of
                // opening again.
                if (State is Initial i)
                {
                    _openwaiters.Enqueue(e);
                    SetState(new Connecting());

                    (new Task(Open)).Start();
                    // The request is not completed here; OnStateChanged finishes it when a ready
                    // state is reached.
                    waiting = true;
                }
                else
                    throw new InvalidOperationException("E3085-08: remote principal cannot open in state [" + State + "].");
            }
            catch (Exception x)
            {
                exception = x;
            }

            if (!waiting)
                e.Complete(exception);
        }

        private void ProcessOpenComplete(OpenCompleteEvent e)
        {
            // Moving to Preparing happens on the event-processing side, after Open has finished
            // its work on the worker thread.
            SetState(new Preparing());
        }

        private class OpenCompleteEvent : PrincipalEvent
        {
            public OpenCompleteEvent() { }
        }

        // background thread

        private void Open()
        {
            // Runs on a pool thread; every exception from the body becomes an OpenErrorEvent
            // rather than faulting the task.
            ValidateEventProcessing(false);

            try
            {
                var open = new RemotePrincipalOpenCommand()
                {
                    RequestedName = this.RequestedName
                };

                Trace("remote principal open using connector [" + Connector + "] ...");
                // The open sends only the requested name, and the reply must carry an
                // ObjectReference identity or the open fails with a protocol exception.
                Connector.ExecuteExtract(out RemotePrincipalStatus status, open);
                
                Trace("received remote principal status, load certificate ...");
                
                if (status.Identity is ObjectReference port)
                    _remotehandle = port;
                else
                    throw new RemotePrincipalProtocolException("E3085-03: remote principal status validation expected object-reference, got [" + status.Identity + "].");

                // The returned certificate is loaded into the device principal's key store through
                // the local target, and the loaded principal becomes the hosted principal.
                var load = new CertificateLoadCommand()
                {
                    Certificate = status.Certificate,
                    KeyStore = DevicePrincipal.GetService<IKeyStoreHandle>()
                };

                _hostedprincipal = this.Target.ExecuteExtract<ISecurityPrincipal>(load);

                Trace("analyze trust ...");
                AnalyzeCertificateTrust();
                
                // Only a hosted principal that is a handle is refreshed; the forced refresh is the
                // wait for its validation, done on this worker thread.
                if (HostedPrincipal is IPrincipalHandle newhandle)
                {
                    Trace("waiting for validation ...");
                    newhandle.Refresh(PrincipalRefreshOption.Force);
                }

                if (this.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(AuthenticationTraceFlag)))
                {
                    var tw = new TokenWriter();
                    tw.WriteLine("Device:       " + DevicePrincipal.GetHandleDebugLineName());
                    tw.WriteLine("Hosted:       " + HostedPrincipal.GetHandleDebugLineName());
                    tw.WriteLine("RemoteHandle: " + _remotehandle.Owner + " " + _remotehandle.Handle);
                    tw.WriteLine("Connector:    [" + Connector + "]");

                    Log.CreateInformation().WithSeverity(LogSeverity.Debug).WithEventCode(this, nameof(Initialize)).WithHeader("M3085-09: RPM client " + HostedPrincipal.Name.Quote() + " established:")
                        .WithData(tw.Text)
                        .Submit();
                }

                // The terminal is created after the hosted principal is known; until then Terminal
                // is null, and GetService passes that value to the proxies it builds.
                _terminal = new RemotePrincipalRemotingClient(this, null);

                // negotiate now if needed
                CompleteNames();

                QueueEvent(new OpenCompleteEvent());    // could be done straight away but access-readiness removes delegation-gate problem

            }
            catch (Exception x)
            {
                // Any failure, such as a wrong identity type or a certificate load error, is
                // reported through the event queue.
                QueueEvent(new OpenErrorEvent(x));
            }
        }

        /// <summary>
        /// The request must be a MemoryStream. Its bytes travel as a RemotePrincipalRequestCommand
        /// wrapped in a CommandRequest with network execution options, and the reply content is
        /// returned as it arrives.
        /// </summary>
        object IRemotePrincipalTerminal.Transact(object request)
        {
            var r = new RemotePrincipalRequestCommand()
            {
                Content = ((MemoryStream)request).ToArray()
            };

            var c = new CommandRequest()
            {
                Command = r
            };

            Connector.ExecuteExtract(out RemotePrincipalResponseResult response, c, ExecutionOptions.Network);

            return (response.Content);
        }

        // remoting diagnostics

        void IRemotePrincipalToRemoting.ReportIO(Boolean incoming, Object argument)
        {
            if (ShowIO)
            {
                // The arrow points right for incoming traffic and left for outgoing.
                Log.CreateDebug().WithHeader("M3085-05: RPM {0} [{1,-30}]", incoming ? "---->" : "<----", GetAPDULabel(argument))
                    .Submit();
            }
        }

        private String GetAPDULabel(Object argument)
        {
            String label;

            // Requests and responses are labelled by method name, other objects by type name, and
            // null as "(undefined)".
            if (argument is ServiceRequest req)
                label = req.MethodName;
            else if (argument is ServiceResponse res)
                label = res.MethodName;
            else if (argument != null)
                label = argument.GetType().Name;
            else
                label = "(undefined)";

            return (label);
        }
    }
}
