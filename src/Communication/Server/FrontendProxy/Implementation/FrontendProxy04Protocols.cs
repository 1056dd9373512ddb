/*
 * Turns a route's protocol argument into an IProxyProtocol. An instance is used as it is, a string
 * is mapped by name, and anything else is refused.
 */
using Common;
using Communication.Server.FrontendProxy.Abstract;
using Communication.Server.FrontendProxy.TCP;
using System;

namespace Communication.Server.FrontendProxy.Implementation
{
    public abstract class FrontendProxy04Protocols : FrontendProxy03Sessions
    {
        protected override IProxyProtocol ParseProtocol(object argument)
        {
            // A string is parsed on the first pass and the resulting protocol is returned on the
            // next. Null matches neither pattern and throws.
            while (true)
            {
                if (argument is IProxyProtocol p)
                {
                    return p;
                }
                else if (argument is string s)
                {
                    argument = ParseProtocolString(s);
                }
                else
                    throw new ArgumentException($"E2491-18: FP protocol argument [{argument}] was not accepted.");
            }
        }

        protected override IProxyProtocol ParseProtocolString(string argument)
        {
            // Matching ignores case, so "TCP" and "tcp" both give a new FpTcpFactory.
            switch (argument.ToLower())
            {
                case "tcp":
                    return new FpTcpFactory();

                // No UDP listener exists, so the "udp" value is refused rather than given a TCP one.
                case "udp":
                    throw new NotSupportedException($"E2491-18: FP proxy [{this}] has no UDP listener; protocol argument {argument.Quote()} was not accepted.");

                default:
                    throw new NotSupportedException($"E2491-18: FP proxy [{this}] protocol argument {argument.Quote()} was not accepted.");
            }
        }
    }
}
