using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

using Common;

using BRIVOTEC.Network;
using BRIVOTEC.Security;

namespace BRIVOTEC.Converters {
    /// <summary>
    /// Provides conversions between string representations of networking addresses and actual types.
    /// </summary>
	public static class NetworkAddressConverter
    {
        /// <summary>
        /// Parse an IP endpoint in a:b format into an IPEndPoint struct; defaultport indicates default if port is not specified.
        /// </summary>
        public static IPEndPoint ParseIPEndPoint(string svalue, int? defaultport = null, bool enabledns = true)
        {
            // Null, empty and whitespace-only text all raise ArgumentNullException, not
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(svalue)) {
                throw new ArgumentNullException(nameof(svalue));
            }
            // Splitting on every colon means IPv6 literals are cut apart; only the first two
            // tokens are ever read and the rest are ignored.
            string[] tokens = svalue.Split(':');
            // With a default port the host alone is enough, as in "host" giving one token; without
            // one, "host:80" with two tokens is required.
            int minlength = (defaultport != null) ? 1 : 2;
            if (tokens.Length < minlength) {
                throw new ArgumentException("E5175-38: TCPIP endpoint expected IP and port.");
            }
            int port; IPAddress addr;
            //  select the address portion; resolves hostnames where applicable
            if (!IPAddress.TryParse(tokens[0], out addr)) {
                if (enabledns) {
                    // A blocking DNS lookup; only the first resolved address is used, whatever its
                    // family.
                    IPHostEntry entry = Dns.GetHostEntry(tokens[0]);
                    if ((entry != null) && (entry.AddressList.Length > 0)) {
                        addr = entry.AddressList.FirstOrDefault();
                    } else {
                        throw new ArgumentException("E5182-16: hostname " + tokens[0].Quote() + " was unresolved.");
                    }
                } else {
                    throw new ArgumentException("E5175-38: malformed IP address.");
                }
            }
            //  now get the port; use the default if none are given
            if (1 < tokens.Length) {
                // The port text is not range checked here; a value outside 0 to 65535 surfaces as
                // the IPEndPoint constructor's exception.
                if (!int.TryParse(tokens[1], out port)) {
                    throw new ArgumentException("E5175-38: malformed port specification.");
                }
            } else if(defaultport != null) {
                port = defaultport.Value;
            } else {
                throw new ArgumentException("E5175-38: missing port specification.");
            }
            return new IPEndPoint(addr, port);
        }
        /// <summary>
        /// Convert the local network address to a debug string representation.
        /// </summary>
        public static string ConvertToDebugString(this NetworkAddress address) {
			string s = address.SAddress;
			// Requires SAddress to be at least eight characters; "ABCDEFGHIJ" gives "ABC-DEF-GH"
			// and later characters are dropped.
			return s.Substring(0, 3) + "-" + s.Substring(3, 3) + "-" + s.Substring(6, 2);
		}
        /// <summary>
        /// Shows "name/keyid" only when both the network name and public key are present; otherwise
        /// falls back to ToString.
        /// </summary>
        public static string ToDisplayString(this NetworkAddress address) {
			string lname = address.NetworkName, tmp;
			CubeNetPublicKeyInfo pki;
			if((null != lname) && (null != (pki = address.PublicKey))) {
                // A null KeyIdentifier leaves only "name/" because concatenation treats null as
                // empty.
                tmp = lname + "/" + pki.KeyIdentifier?.To7String();
			} else {
				tmp = address.ToString();
			}
			return tmp;
		}
	}
}
