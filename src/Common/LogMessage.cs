using System;
using System.Collections.Generic;
using System.Diagnostics;
using Common.Logging;

namespace Common
{
    /// <summary>
    /// The template that <see cref="Log"/> hands out; on submit it is stamped with time and
    /// origin and goes to <see cref="LogContext.Default"/> as the message itself.
    /// </summary>
    internal class LogMessage : ILogMessageTemplate, ILogMessage, ILogMessageIdentification
    {
        private static readonly string _processidentifier = Process.GetCurrentProcess().Id.ToString();
        private readonly List<ILogMessageContent> _body = new List<ILogMessageContent>();

        public LogMessage(LogSeverity severity)
        {
            Severity = severity;
        }

        public LogSeverity Severity { get; set; }
        public string Header { get; set; }
        public string EventCode { get; set; }
        public string Source { get; set; }
        public string Application { get; private set; }
        public string Key { get; private set; }
        public DateTime EventTime { get; private set; }
        public string Origin { get; private set; }
        public string MachineName { get; private set; }
        public string ProcessIdentifier { get; private set; }
        public string ThreadIdentifier { get; private set; }
        public long Sequence { get; set; }
        public ILogMessageContent[] Body => _body.ToArray();

        public void AddData(object data)
        {
            switch (data)
            {
                case null:
                    break;
                case ILogMessageContent content:
                    _body.Add(content);
                    break;
                case Exception error:
                    _body.Add(new LogMessageContent("exception", error.ToString()));
                    break;
                default:
                    _body.Add(new LogMessageContent("text", data.ToString()));
                    break;
            }
        }

        public void Submit()
        {
            var context = LogContext.Default;
            Key = Guid.NewGuid().ToString("N");
            EventTime = DateTime.Now;
            Application = context.Application;
            Origin = Environment.UserName;
            MachineName = Environment.MachineName;
            ProcessIdentifier = _processidentifier;
            ThreadIdentifier = System.Threading.Thread.CurrentThread.ManagedThreadId.ToString();
            context.Submit(this);
        }

        public override string ToString() => Severity + ": " + Header;

        private class LogMessageContent : ILogMessageContent
        {
            public LogMessageContent(string type, string content)
            {
                ContentType = type;
                Content = content;
            }

            public string ContentType { get; }
            public object Content { get; }
        }
    }
}
