using Communication.Server.RSH4581.Abstract;
using Common;
using Common.Stateful;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace Communication.Server.RSH4581
{
    public class RemoteShellServer : RemoteShellStatefulObject
    {
        public IPAddress LocalAddress { get; set; }

        public int LocalPort { get; set; }

        public TcpListener Listener;

        internal HashSet<RemoteShellSession> Sessions;

        public Func<RemoteShellClientInfo, IShellService> ServiceFactory { get; set; }

        public RemoteShellServer()
        {
            Sessions = new HashSet<RemoteShellSession>();
            LocalAddress = IPAddress.Any;
            LocalPort = 8143;
            AddHandler<StartEvent>(ProcessStart);
            AddHandler<AcceptEvent>(ProcessAccept);
            AddHandler<SessionClosedEvent>(ProcessSessionClosed);
            AddHandler<ErrorEvent>(ProcessError);
            AddHandler<StopEvent>(ProcessStop);

        } // end constructor

        protected override void Dispose(bool disposing)
        {
            QueueEvent(new StopEvent());
        } // end method

        public Task Start()
        {
            return ((WaitableEventTask<int>)QueueEvent(new StartEvent())).Task;
        } // end method

        internal void ReportSessionClosed(RemoteShellSession session)
        {
            QueueEvent(new SessionClosedEvent(session));

        } // end method

        protected override void OnEnterState(StatefulObject.StateBase snew)
        {
            { base.OnEnterState(snew); }

            if (snew is Running)
            { AcceptBegin(); }

        } // end method

        private void ProcessStop(StopEvent e)
        {
            switch (State)
            {
                case Final s:
                    {
                        ReportUnhandledEvent(e);
                        break;
                    }

                default:
                    {
                        SetState(new Final());
                        break;
                    }
            } // end switch

        } // end method

        private void ProcessStart(StartEvent e)
        {
            Exception err = null;
            try
            {
                switch (State)
                {
                    case Initial s:
                        {
                            Listener = new TcpListener(
                                LocalAddress, LocalPort);
                            Listener.Start();

                            Log.CreateInformation().WithHeader(
                                "M4581-22: RSH listening on " +
                                LocalAddress?.ToString() + ":" + LocalPort.ToString() + ".").Submit();

                            SetState(new Running());

                            break;
                        }

                    default:
                        {
                            ReportUnhandledEvent(e);

                            break;
                        }
                } // end switch
            }
            catch (Exception ex)
            {
                err = ex;
            }

            ((WaitableEvent)e).Complete(err);

        } // end method

        private void ProcessAccept(AcceptEvent e)
        {
            switch (State)
            {
                case Running s:
                    {
                        RemoteShellSession session = new RemoteShellSession(
                            this, e.Client);

                        Sessions.Add(session);

                        AcceptBegin();

                        break;
                    }

                default:
                    {
                        e.Client.Dispose();
                        ReportUnhandledEvent(e);

                        break;
                    }

            } // end switch

        } // end method

        private void ProcessSessionClosed(SessionClosedEvent e)
        {
            Sessions.Remove(e.Session);
            e.Session.Dispose();

            Trace(true,
                "M4581-28: " + Sessions.Count.ToString() + " session(s) active.");

        } // end method

        private void ProcessError(ErrorEvent e)
        {
            switch (State)
            {
                case Final s:
                    break;
                
                case Failed s:
                    break;

                default:
                    SetState(new Failed(e.Error));
                    break;
            } // end switch

        } // end method

        private async void AcceptBegin()
        {
            TcpClient client = await Listener.AcceptTcpClientAsync();

            QueueEvent(new AcceptEvent(client));

        } // end method


        private class StartEvent : WaitableEventTaskBase<int>
        {
        } // end class

        private class StopEvent : EventBase
        {
        } // end class

        private class AcceptEvent : EventBase
        {
            public TcpClient Client { get; }

            public AcceptEvent(TcpClient client)
            {
                Client = client;
            } // end constructor

        } // end class


        private class SessionClosedEvent : EventBase
        {
            public RemoteShellSession Session { get; }

            public SessionClosedEvent(RemoteShellSession session)
            {
                Session = session;
            } // end constructor

        } // end class

    } // end class
}
