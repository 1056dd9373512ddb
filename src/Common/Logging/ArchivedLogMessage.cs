/*
 * Plain settable record of one log message: identification, timing, origin, severity, body parts
 * and context objects, exposed through both the message and the identification interfaces.
 */
using System;

namespace Common.Logging {
    internal class ArchivedLogMessage : ILogMessage, ILogMessageIdentification {

        public string       Application {
            get;set;
        }

        public string       Key {
            get;set;
        }

        public string       EventCode {
            get;set;
        }

        public DateTime     EventTime {
            get;set;
        }

        public string       Origin {
            get;set;
        }

        public LogSeverity  Severity {
            get;set;
        }

        public string       Header {
            get; set;
        }

        public string       Source {
            get; set;
        }

        public string       MachineName {
            get; set;
        }

        public string       ProcessIdentifier {
            get; set;
        }

        public string       ThreadIdentifier {
            get; set;
        }

        public ILogMessageContent[] Body {
            get; set;
        }

        public object[]     Context {
            get; set;
        }

        public long         Sequence {
            get; set;
        }

        /// <summary>
        /// Body and Context start as empty arrays rather than null, so a new instance can be
        /// enumerated before anything is assigned, though the setters can still store null.
        /// </summary>
        public ArchivedLogMessage() {
            Body = Array.Empty<ILogMessageContent>();
            Context = Array.Empty<object>();
        }
    }
}
