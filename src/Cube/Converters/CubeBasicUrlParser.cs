/*
 * Turns a CUBE URL into an EndPoint by running the base parser and collecting host name, IP
 * address and port through the match callbacks it overrides. ParseEndPoint clears the collected
 * state, hands the URL to Initialize, runs Parse, and always calls Finish, even when Parse throws.
 * It then builds an IPEndPoint when an address was matched, a DnsEndPoint when only a host name
 * was matched, and otherwise throws. Contingent, logical address and service parts are parsed but
 * ignored here.
 */
using Cube.Exceptions;
using Common;
using System.Net;

namespace Cube.Converters
{
    /* ---------------------------------------------------------------------------
     * CubeBasicUrlParser
     * ---------------------------------------------------------------------------
     * <summary>
     * Processes URLs of the form cube:hostspecifier:udp:ipaddress:port</summary>
     * ------------------------------------------------------------------------*/
    public class CubeBasicUrlParser : CubeUrlParserCore
    {
        /* ---------------------------------------------------------------------
         *  properties
         * -------------------------------------------------------------------*/
        protected string HostName { get; private set; }
        protected int Port { get; private set; }

        /// <summary>
        /// Also receives the out value of IPAddress.TryParse in ParseEndPoint, so it can hold
        /// either the parsed address or the whole URL read as an address.
        /// </summary>
        private IPAddress IP = null;

        /* ---------------------------------------------------------------------
         *  ParseEndPoint
         * -------------------------------------------------------------------*/
        public EndPoint ParseEndPoint(string url)
        {
            // The instance keeps its values between calls, so they are reset here; without it, a
            // URL with no udp part would reuse the address from an earlier call.
            HostName = null; IP = null; Port = 0;

            this.Initialize(url);

            try
            {
                Parse();
            }
            finally
            {
                this.Finish();
            }

            EndPoint ret;
            if (IP != null || IPAddress.TryParse(url, out IP))
                ret = new IPEndPoint(IP, Port);
            else if (HostName != null)
                ret = new DnsEndPoint(HostName, Port);
            else
                throw new CubeUriException($"E2767-03: CUBE endpoint argument {url.Quote()} was not accepted.");

            return ret;
        }

        protected override void OnMatchHostName(string hostname)
        {
            HostName = hostname;
        }

        protected override void OnMatchIPAddress(IPAddress ip)
        {
            IP = ip;
        }

        protected override void OnMatchPort(int port)
        {
            Port = port;
        }
    }
}
