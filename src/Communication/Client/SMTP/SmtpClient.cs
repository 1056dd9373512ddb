namespace Communication.Client.SMTP
{
    using System;
    using System.Net;
    using Common;
    using Communication.Client.SMTP.Implementation;

    /// <summary>
    /// SMTP client (RFC 5321).
    /// </summary>
    /// <remarks>
    /// Requests are queued as events and each state keeps what its command needs. After the
    /// greeting the client asks for the capabilities with EHLO; when the server offers STARTTLS and
    /// the connection is not yet secure, it switches to TLS and asks again. A message goes out as
    /// MAIL FROM, one RCPT TO for each recipient, DATA, and the content, dot-stuffed and ended
    /// with a lone ".".
    /// </remarks>
    public class SmtpClient : SmtpClient0Z
    {
        public const int ChunkSize = 4096;

        public override string HostName { get; set; }

        public SmtpClient()
        {
            AddHandler<ReceiveEvent>(ProcessReceive);
            AddHandler<ConnectionReadyEvent>(ProcessConnectionReady);
            AddHandler<ResponseReceivedEvent>(ProcessResponse);
            AddHandler<SecurityEnabledEvent>(ProcessSecurityEnabled);
            AddHandler<SentEvent>(ProcessSent);
            AddHandler<SendMessageEvent>(ProcessSendMessage);
            AddHandler<QuitEvent>(ProcessQuit);
        }

        public void Connect() => QueueEvent(new ConnectEvent()).WaitAndValidate();

        /// <summary>
        /// Sends one message and returns once the server has accepted it.
        /// </summary>
        public void Send(SmtpMessageParameters parameters) => QueueEvent(new SendMessageEvent(ValidateMessageParameters(parameters))).WaitAndValidate();

        /// <summary>
        /// Ends the session with QUIT; the client is then closed.
        /// </summary>
        public void Quit() => QueueEvent(new QuitEvent()).Wait();

        public override string ToString() => $"SmtpClient {HostName}:{Port}";

        protected override void OnStateChanged(StateBase sold, StateBase snew)
        {
            base.OnStateChanged(sold, snew);
            // A message still in progress fails with the client.
            if ((snew is Failed || snew is Final) && _pending != null)
            {
                var e = _pending;
                _pending = null;
                e.Complete(new SmtpClientException($"E2204-31: SMTP client [{this}] message not sent.", (snew as Failed)?.Error));
            }
        }

        private void ProcessConnectionReady(ConnectionReadyEvent e)
        {
            if (State is Connected)
            {
                SetState(new ReadPrompt());
                ReadBegin();
            }
            else ReportUnhandledEvent(e);
        }

        private void ProcessSecurityEnabled(SecurityEnabledEvent e)
        {
            // Capabilities are asked for again over the secure link.
            if (State is EnableSecurity)
            {
                Capabilities.Clear();
                SendHello();
            }
            else ReportUnhandledEvent(e);
        }

        private void ProcessSendMessage(SendMessageEvent e)
        {
            if (State is Ready)
            {
                _pending = e;
                SetState(new MailCommand(e));
                SendCommand($"MAIL FROM:<{e.Parameters.Sender.Address}>");
            }
            else e.Complete(new InvalidOperationException($"E2204-29: SMTP client [{this}] is not ready in state [{State}]."));
        }

        private void ProcessQuit(QuitEvent e)
        {
            if (State is Ready)
            {
                SetState(new Quitting(e));
                SendCommand("QUIT");
            }
            else e.Complete();
        }

        private void ProcessResponse(ResponseReceivedEvent e)
        {
            var code = e.Code;
            switch (State)
            {
                case ReadPrompt _:
                    if (code == 220) SendHello();
                    else TriggerError($"E2204-33: SMTP server {HostName.Quote()} refused the session: {code} {ResponseText}");
                    break;
                case InquiryCapabilities _:
                    if (code != 250) TriggerError($"E2204-35: SMTP server {HostName.Quote()} refused EHLO: {code} {e.Text}");
                    else if (!IsSecure && Capabilities.Contains("STARTTLS"))
                    {
                        SetState(new EnableSecurity());
                        SendCommand("STARTTLS");
                    }
                    else
                    {
                        SetState(new Ready());
                        CompleteConnectWaiter();
                    }
                    break;
                case EnableSecurity _:
                    if (code == 220) QueueEvent(new SwitchToSecureEvent());
                    else TriggerError($"E2204-37: SMTP server {HostName.Quote()} refused STARTTLS: {code} {e.Text}");
                    break;
                case MailCommand s:
                    if (code == 250) SendRecipient(s.E, 0);
                    else TriggerError($"E2204-39: SMTP server refused sender: {code} {e.Text}");
                    break;
                case RecipientCommand s:
                    if (code == 250 || code == 251) SendRecipient(s.E, s.Index + 1);
                    else TriggerError($"E2204-41: SMTP server refused recipient {s.E.Parameters.Recipients[s.Index].Address.Quote()}: {code} {e.Text}");
                    break;
                case DataCommand s:
                    if (code == 354)
                    {
                        SetState(new ContentTransmission(s.E));
                        SendChunk((ContentTransmission)State);
                    }
                    else TriggerError($"E2204-43: SMTP server refused DATA: {code} {e.Text}");
                    break;
                case ContentSent s:
                    if (code == 250)
                    {
                        _pending = null;
                        SetState(new Ready());
                        s.E.Complete();
                    }
                    else TriggerError($"E2204-45: SMTP server refused the message: {code} {e.Text}");
                    break;
                case Quitting s:
                    SetState(new Closing());
                    s.E.Complete();
                    break;
                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }

        private void ProcessSent(SentEvent e)
        {
            if (State is ContentTransmission t)
            {
                if (!t.Done) SendChunk(t);
                else
                {
                    // The whole content is out; the server's reply comes next.
                    SetState(new ContentSent(t.E));
                    ReadBegin();
                }
            }
        }

        private void SendHello()
        {
            SetState(new InquiryCapabilities());
            SendCommand($"EHLO {Dns.GetHostName()}");
        }

        private void SendRecipient(SendMessageEvent e, int index)
        {
            var recipients = e.Parameters.Recipients;
            if (index < recipients.Count)
            {
                // States of one type count as equal, so the next recipient updates the state in
                // place.
                if (State is RecipientCommand s) s.Index = index;
                else SetState(new RecipientCommand(e, index));
                SendCommand($"RCPT TO:<{recipients[index].Address}>");
            }
            else
            {
                SetState(new DataCommand(e));
                SendCommand("DATA");
            }
        }

        /// <summary>
        /// Writes the next piece of the content. A line starting with "." gets a second one, and
        /// after the last piece the content is ended with CRLF "." CRLF.
        /// </summary>
        private void SendChunk(ContentTransmission t)
        {
            var content = t.E.Parameters.Content;
            var count = content == null ? 0 : content.Read(t.Buffer, 0, ChunkSize);
            var o = 0;
            for (var i = 0; i < count; i++)
            {
                var b = t.Buffer[i];
                if (t.AtLineStart && b == '.') t.Stuffed[o++] = (byte)'.';
                t.Stuffed[o++] = b;
                t.AtLineStart = t.LastByte == '\r' && b == '\n';
                t.LastByte = b;
            }
            if (count == 0)
            {
                var end = (t.AtLineStart || t.LastByte == -1 ? "" : "\r\n") + ".\r\n";
                foreach (var c in end) t.Stuffed[o++] = (byte)c;
                t.Done = true;
            }
            SendData(t.Stuffed, 0, o);
        }

        private SendMessageEvent _pending;

        private class Ready : StateBase { }

        private class MailCommand : StateBase
        {
            public readonly SendMessageEvent E;
            public MailCommand(SendMessageEvent e) { E = e; }
        }

        private class RecipientCommand : StateBase
        {
            public readonly SendMessageEvent E;
            public int Index;
            public RecipientCommand(SendMessageEvent e, int index) { E = e; Index = index; }
        }

        private class DataCommand : StateBase
        {
            public readonly SendMessageEvent E;
            public DataCommand(SendMessageEvent e) { E = e; }
        }

        private class ContentTransmission : Transmission
        {
            public readonly SendMessageEvent E;
            public readonly byte[] Buffer = new byte[ChunkSize];
            public readonly byte[] Stuffed = new byte[2 * ChunkSize + 5];
            public bool AtLineStart = true;
            public int LastByte = -1;
            public bool Done;
            public ContentTransmission(SendMessageEvent e) { E = e; }
        }

        private class ContentSent : StateBase
        {
            public readonly SendMessageEvent E;
            public ContentSent(SendMessageEvent e) { E = e; }
        }

        private class Quitting : StateBase
        {
            public readonly QuitEvent E;
            public Quitting(QuitEvent e) { E = e; }
        }

        private class SendMessageEvent : SmtpClientWaitableEvent
        {
            public readonly SmtpMessageParameters Parameters;
            public SendMessageEvent(SmtpMessageParameters parameters) { Parameters = parameters; }
        }

        private class QuitEvent : SmtpClientWaitableEvent { }
    }
}
