using System.Text;

using Cube.Interface.Network;

namespace Cube.Converters
{
    /// <summary>
    /// Static formatter that renders a network message as one diagnostic line: its type, sender,
    /// recipient, sequence, hop and metric.
    /// </summary>
    public static class MessageTraceFormatter
    {
        public static string ToDebugString(IMessage message)
        {
            var builder = new StringBuilder(message.GetType().Name);
            builder.AppendFormat(" {0}->{1} seq={2} hop={3} metric={4}",
                message.Sender, message.Recipient, message.Sequence, message.Hop, message.Metric);
            return builder.ToString();
        }
    }
}
