/*
 * Drives the client's socket I/O and response handling as steps of an event loop. Asynchronous
 * read and write callbacks only queue events, so ending each operation and acting on its result
 * happen inside the handlers registered in the constructor. A completed read commits bytes to the
 * shared CommandBuffer and queues a ReceiveEvent. ProcessReceive then takes complete lines and
 * routes each one, by its "+OK" or "-ERR" prefix and by the current state, to a state change or a
 * command callback. At most one read is outstanding at a time, tracked in _read.
 */
using Common;
using Communication.Client.POP3.Exceptions;
using System;

namespace Communication.Client.POP3.Implementation
{
    public abstract class Pop3Client03IO : Pop3Client02Connect
    {
        private readonly CommandBuffer _cb;
        private IAsyncResult _read;
        private IAsyncResult _write;
        protected override CommandBuffer CB => _cb;

        public Pop3Client03IO()
        {
            _cb = new CommandBuffer();

            AddHandler<ReadCompletedEvent>(ProcessReadCompleted);
            AddHandler<WriteEvent>(ProcessWrite);
            AddHandler<WriteCompleteEvent>(ProcessWriteComplete);
        }

        // === OVERRIDES ============================================================

        public override string ToString()
        {
            return GetType().Name;
        }

        private void ProcessReadCompleted(ReadCompletedEvent e)
        {
            // In the Final state the completed read is not ended, so its bytes are never
            // committed.
            if (!(State is Final))
            {
                ReadEnd(e.AR);
            }
        }

        /// <summary>
        /// Once a command has been sent, these states wait for the server's reply, so a read is
        /// started; a send in any other state is reported as unhandled.
        /// </summary>
        protected override void ProcessSend(SendEvent e)
        {
            if (State is Authenticate)
            {
                ReadBegin();
            }
            else if (State is Command)
            {
                ReadBegin();
            }
            else if (State is RequestSecuritySwitch)
            {
                ReadBegin();
            }
            else if (State is Quitting)
            {
                ReadBegin();
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        protected override void ProcessWrite(WriteEvent e)
        {
            if (!(State is Final))
            {
                WriteBegin(e);
            }
        }

        private void ProcessWriteComplete(WriteCompleteEvent e)
        {
            // EndWrite returns false for a result that is not the current write, and also for a
            // failed write; in the failed case an ErrorEvent has already been queued.
            if (EndWrite(e.AR))
            {
                QueueEvent(new SendEvent());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        /// <summary>
        ///     Try to read and process any commands, but if a command is incomplete, break out to start another
        ///     read operation.
        /// </summary>
        protected sealed override void ProcessReceive(ReceiveEvent e)
        {
            while (CB.DataAvailable)
            {
                string line;
                // In the MessageContent state the buffer is not parsed line by line here;
                // TrySatisfy is called once and the loop stops.
                if (State is MessageContent mc) { mc.TrySatisfy(); break; }
                // A null result means no complete line is buffered yet, so the loop exits and
                // waits for more bytes.
                if ((line = CB.ReadLine()) != null)
                {
                    TraceReceive(line);
                    ReceiveResponseLine(line);
                }
                else
                {
                    break;
                }
            }

            // A new read starts only when the current state reports that it is still expecting
            // data.
            ContinueReadingWhenNeeded();
        }

        protected void ContinueReadingWhenNeeded()
        {
            if ((ShouldContinueReading())) ReadBegin();
        }

        // --- read/write ---

        protected override void ReadBegin()
        {
            // The guard keeps a single read outstanding; a second call while one is pending does
            // nothing.
            if (_read == null)
            {
                // GetBuffer gives the free region of the command buffer; when it returns false, no
                // read is started.
                if (_cb.GetBuffer(out var start, out var length))
                {
                    // The callback only queues an event, so EndRead runs later in
                    // ProcessReadCompleted rather than on the I/O callback thread.
                    _read = ActiveStream.BeginRead(_cb.Buffer, start, length, ReadComplete, null);
                }
                else
                {
                    // E2205-05: command buffer full warning
                }
            }
            else
            {
                // E2205-06: attempt to read when read in progress
            }
        }

        private void ReadComplete(IAsyncResult ar)
        {
            QueueEvent(new ReadCompletedEvent(ar));
        }

        private void ReadEnd(IAsyncResult ar)
        {
            // Results that are not the current read are ignored, so a stale completion cannot
            // commit bytes.
            if (!ReferenceEquals(ar, _read))
            {
                Warning("E2210-02: received unexpected [IAsyncResult] in [EndRead].");
                return;
            }

            // _read is cleared before EndRead, so a later ReadBegin can start a new read even if
            // EndRead throws.
            _read = null;

            try
            {
                var count = ActiveStream.EndRead(ar);
                // A zero-byte read means the peer closed the connection.
                if (0 < count)
                {
                    _cb.CommitBytes(count);
                    QueueEvent(new ReceiveEvent());
                }
                else
                {
                    // closed socket is end of input
                    QueueEvent(new ConnectionClosedEvent());
                }
            }
            catch (Exception ex)
            {
                Warning("E2210-03: I/O problem in [ReadEnd]:\n" + ex.ToSummaryString());
                QueueEvent(new ErrorEvent(ex));
            }
        }


        private bool ShouldContinueReading()
        {
            return State is IReceiveIndicator irc && irc.ExpectingData;
        }

        // === RECEIVING ===

        private void ReceiveResponseLine(string line)
        {
            // The prefix and any following whitespace are stripped, e.g. "+OK 2 320" passes "2
            // 320" on and "-ERR locked" passes "locked".
            if (line.StartsWith("+OK"))
            {
                ReceiveSuccessResponse(line.Substring(3).TrimStart());
            }
            else if (line.StartsWith("-ERR"))
            {
                ReceiveErrorResponse(line.Substring(4).TrimStart());
            }
            else if (State is IReceiveData)
            {
                // Untagged lines go to a state that accepts data; OnData returning true marks the
                // command as complete.
                if (((IReceiveData)State).OnData(line))
                {
                    QueueEvent(new CommandCompletedEvent());
                }
            }
            else if (State is MessageContent)
            {
                throw new InvalidOperationException();
            }
            else
            {
                Log.Warning("[{0}] response was not processed in state [{1}]: {2}", this, State, line);
            }
        }

        private void ReceiveErrorResponse(string message)
        {
            // An error during authentication moves the client to Failed; an error during a command
            // is handed to that command's OnError.
            if (State is Authenticate)
            {
                SetState(new Failed(new Pop3ClientException("E2204-19: authentication error: " + message)));
            }
            else if (State is Command command)
            {
                Warning("W2210-24: POP3 command [" + State + "] failed.");
                command.OnError(new Exception(message));
            }
            else
            {
                Log.Error("[{0}] error response: {1}", this, message);
            }

        }

        private void ReceiveSuccessResponse(string message)
        {
            // After the greeting, an insecure connection requests capabilities first, while a
            // secure one goes straight to sending the user name.
            if (State is ReadPrompt)
            {
                if (!IsSecure)
                {
                    SetState(new RequestCapabilities());
                }
                else
                {
                    SetState(new AuthenticateUser());
                }
            }
            else if (State is RequestCapabilities)
            {
                // ignore: the CAPA commands is optional.
            }
            else if (State is RequestSecuritySwitch)
            {
                // The state changes before the switch event is queued, so the upgrade runs in the
                // SecurityUpgrading state.
                SetState(new SecurityUpgrading());
                QueueEvent(new SwitchToSecureEvent());
            }
            else if (State is AuthenticateUser)
            {
                SetState(new AuthenticatePassword());
            }
            else if (State is AuthenticatePassword)
            {
                SetState(new Ready());
            }
            else if (State is Command command)
            {
                // OnSuccess returns false when the command still needs more data, for example
                // further lines, and the command stays current.
                if (command.OnSuccess(Client, message))
                {
                    CommandComplete();
                }
            }
            else if (State is Quitting)
            {
                QueueEvent(new CloseEvent());
            }
            else
            {
                Log.Warning("[{0}] state [{1}] success of what? {2}", this, State, message);
            }
        }

        // --- write ---

        private void WriteBegin(WriteEvent e)
        {
            // Only the latest write is tracked in _write; the buffer is sent from offset 0 for
            // e.Count bytes.
            _write = ActiveStream.BeginWrite(e.Buffer, 0, e.Count, WriteComplete, null);
        }

        private void WriteComplete(IAsyncResult ar)
        {
            QueueEvent(new WriteCompleteEvent(ar));
        }

        private bool EndWrite(IAsyncResult ar)
        {
            // A result that does not match _write returns false without calling EndWrite.
            if (ReferenceEquals(ar, _write))
            {
                _write = null;
                try
                {
                    ActiveStream.EndWrite(ar);
                    return true;
                }
                catch (Exception ex)
                {
                    QueueEvent(new ErrorEvent(ex));
                }
            }
            return false;
        }




    }
}
