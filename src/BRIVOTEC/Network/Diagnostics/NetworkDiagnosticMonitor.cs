/*
 * Appends one trace line per reported message to a text file, and does nothing while
 * OutputFileName is null. The static lock serialises appends from concurrent callers so that
 * records do not interleave.
 */
using Common;
using BRIVOTEC.Network.Logical;
using System.IO;
using System.Text;

namespace BRIVOTEC.Network.Diagnostics
{
    public static class NetworkDiagnosticMonitor
    {
        private static object SyncRoot { get; } = new object();

        public static string OutputFileName { get; set; }

        public static void Report(INetworkAdapter adapter, Message message)
        {
            if (OutputFileName is not null)
            {
                lock (SyncRoot)
                {
                    File.AppendAllText(OutputFileName, ConvertToTraceRecord(adapter, message));
                }
            }
        }
        /// <summary>
        /// The record is a fixed prefix followed by six fields joined with "|": network name,
        /// sender, recipient, Q for a request or R otherwise, message kind, and the timestamp in
        /// the round-trip "O" format.
        /// </summary>
        private static string ConvertToTraceRecord(INetworkAdapter adapter, Message message)
        {
            var buffer = new StringBuilder();
            var data = new string[]
            {
                adapter.NetworkName,
                message.Sender.ToPrintableString(),
                message.Recipient.ToPrintableString(),
                message.IsRequest ? "Q" : "R",
                message.GetMessageType().Kind.ToString(),
                message.Timestamp.ToString("O")
            };
            buffer.AppendLine("D5233-05: " + data.ToSeparatorList("|"));

            return buffer.ToString();
        }
    }
}
