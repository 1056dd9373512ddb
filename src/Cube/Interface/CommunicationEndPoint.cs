using Common;

namespace Cube.Interface
{
    /// <summary>
    /// Specifies context-dependent network communication end-point information.
    /// </summary>
    public abstract class CommunicationEndPoint
    {
        /// <summary>
        /// Requested priority associated with end-point.
        /// </summary>
        public int Priority;
    }

    /// <summary>
    /// Specifies UDP type communication endpoint.
    /// </summary>
    public class UdpCommunicationEndPoint : CommunicationEndPoint
    {
        /// <summary>
        /// This throws if Address is null.
        /// </summary>
        public override string ToString() => $"{GetType().Name}({Address.ToHex()}:{Port})";

        /// <summary>
        /// Gets or sets target address of memory cluster frame endpoint.
        /// </summary>
        public byte[] Address;

        /// <summary>
        /// Gets or sets target port of memory cluster frame endpoint.
        /// </summary>
        public int Port;

        /// <summary>
        /// Indicates whether a given UDP endpoint supports Cube Aggregated Appliance Protocol over BSD TCP.
        /// </summary>
        public bool SupportsTCP = true;
    }

    /// <summary>
    /// Specifies URL type communication endpoint.
    /// </summary>
    public class UrlCommunicationEndPoint : CommunicationEndPoint
    {
        public override string ToString()
        {
            var v = URL;
            // URLs longer than 30 characters are cut to ".." plus the last 28 characters, so a
            // 40-character URL prints as 30 characters.
            v = (30 < (v?.Length   ?? 0)) ? ".." + v.Substring(v.Length - 28) : v;
            return $"URLEP({v})";
        }

        /// <summary>
        /// Gets or sets target URL of memory cluster frame endpoint.
        /// </summary>
        public string URL;
    }
}
