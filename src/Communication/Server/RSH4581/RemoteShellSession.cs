using Common.Stateful;
using Common;
using Communication.Server.RSH4581.Abstract;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;

namespace Communication.Server.RSH4581
{
    internal class RemoteShellSession : RemoteShellStatefulObject
    {
        private readonly Lazy<IShellService> _service;

        private IShellService Service => _service.Value;

        private readonly Queue<CommandEvent> _commandqueue;

        private readonly Queue<ResultEvent> _resultqueue;

        private CommandBuffer InputBuffer { get; }

        private RemoteShellServer Server { get; }

        private TcpClient NetworkClient { get; }

        private RemoteShellClientInfo Info { get; }

        private bool _reading;
        private bool _executing;
        private bool _sending;
        private bool _closing;

        private NetworkStream IO { get; }

        public RemoteShellSession(
            RemoteShellServer server, TcpClient client)
        {
            Server = server ?? throw new ArgumentNullException("server");
            NetworkClient = client ?? throw new ArgumentNullException("client");
            IO = NetworkClient.GetStream();
            Info = new RemoteShellClientInfo();
            Info.RemoteEndpoint = NetworkClient.Client.RemoteEndPoint;
            _service = new Lazy<IShellService>(ValidateService);
            _commandqueue = new Queue<CommandEvent>();
            _resultqueue = new Queue<ResultEvent>();
            InputBuffer = new CommandBuffer();

            Trace(true, "M4581-23: RSH session [" +
                Info.RemoteEndpoint?.ToString() + "] created.");

            AddHandler<ReadStartEvent>(ProcessReadStart);
            AddHandler<ReadCompleteEvent>(ProcessReadComplete);
            AddHandler<CommandEvent>(ProcessCommand);
            AddHandler<ResultEvent>(ProcessResult);
            AddHandler<SendCompleteEvent>(ProcessSendComplete);
            AddHandler<ExecuteCompleteEvent>(ProcessExecuteComplete);
            AddHandler<ErrorEvent>(ProcessError);
            AddHandler<DisposeEvent>(ProcessDispose);
            AddHandler<CloseEvent>(ProcessClose);

            _ = Task.Factory.StartNew(() => QueueEvent(new ReadStartEvent()));

        } // end constructor

        private IShellService ValidateService()
        {
            if (Server.ServiceFactory == null)
            {
                throw new NotSupportedException(
                    "E4581-26: service factory unavailable.");
            }

            var t = Server.ServiceFactory(Info);

            return t;

        } // end method

        protected virtual bool Verbose => 
            ClassTrace.IsTraceEnabled(typeof(RemoteShellSession));

        protected override void Dispose(bool disposing)
        {
            QueueEvent(new DisposeEvent());

        } // end method

        protected override void OnEnterState(StateBase snew)
        {
            { base.OnEnterState(snew); }

            switch (State)
            {
                case Failed s:
                    NetworkClient.Close();
                    Server.ReportSessionClosed(this);
                    break;

                case Closed s:
                    NetworkClient.Close();
                    Server.ReportSessionClosed(this);
                    break;

            } // end switch

        } // end method

        protected override void OnExitState(StateBase sold)
        {
            { base.OnExitState(sold); }

            switch (sold)
            {
                case Final s:
                    base.Dispose(true);
                    break;

            } // end switch

        } // end method

        private class Closed : StateBase
        {

        } // end class

        private void ProcessReadStart(ReadStartEvent e)
        {
            switch (State)
            {
                case Initial s:
                    SetState(new Running());
                    break;

            } // end switch

            int offset = 0, requested = 0;

            switch (State)
            {
                case Running s:
                    if (!_reading)
                    {
                        try
                        {
                            if (InputBuffer.GetBuffer(out offset, out requested))
                            {
                                IO.ReadAsync(
                                    InputBuffer.Buffer, offset, requested).
                                    ContinueWith(t =>
                                    {
                                        var err = t.Exception;
                                        if (err != null)
                                        { QueueEvent(new ErrorEvent(err)); }
                                        else
                                        { QueueEvent(new ReadCompleteEvent(t.Result)); }
                                    });

                                _reading = true;
                            }
                        }
                        catch (ObjectDisposedException)
                        {
                            return;
                        }
                        catch (Exception ex)
                        {
                            QueueEvent(new ErrorEvent(ex));
                        }
                    }

                    break;

            } // end switch

        } // end method

        private void ProcessReadComplete(ReadCompleteEvent e)
        {
            try
            {
                switch (State)
                {
                    case Running s:
                        if (_reading)
                        {
                            _reading = false;
                            InputBuffer.CommitBytes(e.Result);

                            string line;

                            for (;;)
                            {
                                line = InputBuffer.ReadLine();
                                if (line == null) { break; }

                                Trace(Verbose,
                                    "W4581-24: RSH command received:",
                                    line);

                                QueueEvent(new CommandEvent(line));

                            } // end for

                            if (0 < e.Result)
                            {
                                QueueEvent(new ReadStartEvent());
                            }
                            else
                            {
                                QueueEvent(new CloseEvent());
                            }
                        }
                        else
                        {
                            ReportUnhandledEvent(e);
                        }

                        break;

                    default:
                        {
                            ReportUnhandledEvent(e);
                            break;
                        }
                } // end switch
            }
            catch (Exception ex)
            {
                QueueEvent(new ErrorEvent(ex));
            }

        } // end method

        private void ProcessCommand(CommandEvent e)
        {
            switch (State)
            {
                case Running s:
                    _commandqueue.Enqueue(e);
                    CommandQueueFlush();
                    break;

                default:
                    ReportUnhandledEvent(e);
                    break;

            } // end switch

        } // end method

        private void ProcessResult(ResultEvent e)
        {
            switch (State)
            {
                case Running s:
                    _resultqueue.Enqueue(e);

                    if (e.SessionTerminated)
                    {
                        _closing = true;
                    }

                    ResultQueueFlush();

                    break;

                default:
                    ReportUnhandledEvent(e);
                    break;
            } // end switch

        } // end method

        private void ProcessExecuteComplete(ExecuteCompleteEvent e)
        {
            switch (State)
            {
                case Running s:
                    if (_executing)
                    {
                        _executing = false;
                    }

                    CommandQueueFlush();

                    break;

                default:
                    ReportUnhandledEvent(e);
                    break;
            } // end switch

        } // end method

        private void ProcessSendComplete(SendCompleteEvent e)
        {
            switch (State)
            {
                case Running s:
                    _sending = false;
                    ResultQueueFlush();
                    if (_closing && !_sending)
                    {
                        QueueEvent(new CloseEvent());
                    }
                    break;

                default:
                    ReportUnhandledEvent(e);
                    break;
            } // end switch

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
                    var pex = e.Error.PruneToSignificant();
                    Warning(true, "W4581-27: RSH session error: " + pex.Message, pex);
                    SetState(new Failed(pex));
                    break;
            } // end switch

        } // end method

        private void ProcessClose(CloseEvent e)
        {
            switch (State)
            {
                case Running s:
                    SetState(new Closed());
                    break;

                default:
                    ReportUnhandledEvent(e);
                    break;
            } // end switch

        } // end method

        private void ProcessDispose(DisposeEvent e)
        {
            switch (State)
            {
                case Final s:
                    break;

                default:
                    SetState(new Final());
                    break;
            } // end switch

        } // end method

        private class ReadStartEvent : EventBase
        {

        } // end class

        private class ReadCompleteEvent : EventBase
        {
            public int Result { get; }

            public ReadCompleteEvent(int result)
            {
                Result = result;
            } // end constructor

        } // end class        

        private class CommandEvent : EventBase
        {
            public string Line { get; }

            public CommandEvent(string line)
            {
                Line = line;
            } // end constructor

        } // end class


        private class ResultEvent : EventBase
        {
            public string Content { get; }

            public bool SessionTerminated { get; }

            public ResultEvent(string content, bool terminated)
            {
                Content = content;
                SessionTerminated = terminated;
            } // end constructor

        } // end class


        private class SendCompleteEvent : EventBase
        {
        } // end class

        private class ExecuteCompleteEvent : EventBase
        {
        } // end class

        private class CloseEvent : EventBase
        {
        } // end class

        private void ResultQueueFlush()
        {
            if (!_sending && 0 < _resultqueue.Count)
            {
                ResultEvent e = _resultqueue.Dequeue();

                var buffer = e.Content.ToUTF8();

                IO.WriteAsync(
                    buffer, 0, buffer.Length).
                    ContinueWith(t =>
                    {
                        var err = t.Exception;
                        if (err != null)
                        { QueueEvent(new ErrorEvent(err)); }
                        else
                        { QueueEvent(new SendCompleteEvent()); }

                    });

                _sending = true;
            }

        } // end method

        private void CommandQueueFlush()
        {
            if (!_executing && 0 < _commandqueue.Count)
            {
                CommandEvent e = _commandqueue.Dequeue();

                try
                {
                    ServiceInvokeStart(e);
                    _executing = true;
                }
                catch (Exception ex)
                {
                    QueueEvent(new ErrorEvent(ex));
                }
            }

        } // end method

        private void ServiceInvokeStart(CommandEvent e)
        {
            Service.ExecuteCommand(e.Line).ContinueWith(ServiceInvokeComplete);

        } // end method

        private void ServiceInvokeComplete(Task<RemoteShellResult> t)
        {
            string text;
            RemoteShellResult r = null;
            bool terminated;

            var err = t.Exception;
            if (err != null)
            {
                Warning(true, "W4581-25: command failed: " + err.Message);

                text = err.ToSummaryString();
                terminated = true;
            }
            else
            {
                r = t.Result;
                text = r.Content;
                if (!text.EndsWith("\r\n")) text += "\r\n";
                terminated = r.SessionTerminated;
            }

            QueueEvent(new ResultEvent(text, terminated));

            if (!terminated)
            {
                QueueEvent(new ExecuteCompleteEvent());
            }

        } // end method

    } // end class
}
