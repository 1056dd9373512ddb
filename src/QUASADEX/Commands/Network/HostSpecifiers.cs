/*
 * Host specifiers: an empty abstract base over Specifier, and a DNS variant whose HostName can be
 * set through its constructor.
 */
using Common; using Common.Logging; using System.Net;
using System.Runtime.Serialization;

namespace QUASADEX.Commands.Network
{
    public abstract class HostSpecifier : Specifier
    {
    }

    public class DnsHostSpecifier : HostSpecifier
    {
        public string HostName;

        // Not from parser method.

        public DnsHostSpecifier()
        {
        }

        public DnsHostSpecifier(string name)
        {
            HostName = name;
        }
    }
}
