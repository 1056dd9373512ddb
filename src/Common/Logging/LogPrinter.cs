using System;
using System.Linq;
using System.Text;

namespace Common.Logging {
    /// <summary>
    /// Turns a log message into text in one of the <see cref="LogPrinterFormat"/> forms; the
    /// text ends with a newline.
    /// </summary>
    internal static class LogPrinter {
        public static string Format(ILogMessage message, LogPrinterFormat format) {
            var body = (message.Body ?? Array.Empty<ILogMessageContent>()).Select(ContentText).ToArray();
            var time = message.EventTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var builder = new StringBuilder();

            switch(format) {
                case LogPrinterFormat.MultiLine:
                    builder.Append($"{time} [{message.Severity}] {message.Application} {message.MachineName}:{message.ProcessIdentifier} #{message.Sequence}\n");
                    builder.Append(message.Header).Append('\n');
                    AppendIndented(builder, body);
                    builder.Append('\n');
                    break;

                case LogPrinterFormat.Parsable:
                    builder.Append(string.Join("\t", new[] {
                        time, message.Severity.ToString(), message.Application, message.MachineName, message.ProcessIdentifier,
                        message.Sequence.ToString(), message.EventCode, message.Header }.Concat(body).Select(Escape)));
                    builder.Append('\n');
                    break;

                case LogPrinterFormat.JSON:
                    builder.Append("{\"time\":").Append(Quote(message.EventTime.ToString("o")))
                        .Append(",\"severity\":").Append(Quote(message.Severity.ToString()))
                        .Append(",\"application\":").Append(Quote(message.Application))
                        .Append(",\"machine\":").Append(Quote(message.MachineName))
                        .Append(",\"process\":").Append(Quote(message.ProcessIdentifier))
                        .Append(",\"sequence\":").Append(message.Sequence)
                        .Append(",\"event\":").Append(Quote(message.EventCode))
                        .Append(",\"header\":").Append(Quote(message.Header))
                        .Append(",\"body\":[").Append(string.Join(",", body.Select(Quote))).Append("]}\n");
                    break;

                default:
                    builder.Append($"{message.EventTime:HH:mm:ss.fff} {message.Severity,-11} {message.Header}\n");
                    AppendIndented(builder, body);
                    break;
            }

            return builder.ToString();
        }

        private static string ContentText(ILogMessageContent content) {
            return content.Content is byte[] bytes ? HexDump.Convert(bytes) : content.Content?.ToString();
        }

        private static void AppendIndented(StringBuilder builder, string[] body) {
            foreach(var line in body.SelectMany(b => (b ?? "").TrimEnd('\n').Split('\n'))) {
                builder.Append("    ").Append(line.TrimEnd('\r')).Append('\n');
            }
        }

        private static string Escape(string text) {
            return (text ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static string Quote(string text) {
            if(text is null) {
                return "null";
            }

            var builder = new StringBuilder("\"");
            foreach(var c in text) {
                switch(c) {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if(c < ' ') {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else {
                            builder.Append(c);
                        }
                        break;
                }
            }
            return builder.Append('"').ToString();
        }
    }
}
