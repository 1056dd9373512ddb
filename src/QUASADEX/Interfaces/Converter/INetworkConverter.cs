/*
 * Declares the contract for turning loosely typed arguments and text into network endpoint
 * descriptors, URIs, IP addresses and IP endpoints. It also resolves arguments into execution
 * targets, cluster nodes, network adapters, report sources, session managers, URL handlers and
 * router endpoints. Many members take an IExecutionContext plus an object argument and return one
 * typed result, while others work on a NetworkEndPointDescriptor alone. NetworkEndPointDescriptor
 * ties the members together: ParseEndPointURI, ConvertToEndPoint and EvaluateEndPoint return it,
 * and ConvertEndPointToUri, ConvertToIPEndPoint and EvaluateEndPoint accept it.
 */
using System;
using System.Net;

using Communication.Interfaces;

using QUASADEX.Commands;
using QUASADEX.Commands.Session;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface INetworkConverter
    {
        NetworkEndPointDescriptor ParseEndPointURI(IExecutionContext ec, string text);

        object ConvertToCubeNode(IExecutionTarget target, object service);

        /// <summary>
        /// Overloaded with and without an IExecutionContext, so the context-free form can be called
        /// where no context is at hand.
        /// </summary>
        string ConvertEndPointToUri(NetworkEndPointDescriptor ep);

        string ConvertEndPointToUri(IExecutionContext ec, NetworkEndPointDescriptor ep);

        string ConvertToURL(IExecutionContext ec, object argument);

        NetworkEndPointDescriptor ConvertToEndPoint(IExecutionContext ec, object argument);

        System.Collections.Generic.IEnumerable<NetworkEndPointDescriptor> ConvertToEndPoints(IExecutionContext ec, System.Collections.Generic.IEnumerable<object> arguments);

        /// <summary>
        /// The Common.ITypeSet parameter defaults to null, so three-argument calls compile. The
        /// return and context types are written with global:: so that QUASADEX resolves from the
        /// root namespace and not relative to the enclosing namespace.
        /// </summary>
        global::QUASADEX.IExecutionTarget ConnectExecutionTarget(global::QUASADEX.IExecutionContext ec, object argument, IPrincipalHandle actor, Common.ITypeSet iftset = null);

        QUASADEX.Interfaces.ICubeNetworkAdapter ConvertToCubeNetworkAdapter(QUASADEX.IExecutionContext ec, object argument);

        /// <summary>
        /// nothrow defaults to true here, while ConvertNameOrDottedIPToIPAddress defaults it to
        /// false, so the two behave differently when the flag is omitted.
        /// </summary>
        System.Collections.Generic.IEnumerable<IPAddress> ConvertToIPAddressList(object argument, bool nothrow = true);

        /// <summary>
        /// Of the three ConvertToIPEndPoint overloads, only this descriptor-based one yields a
        /// single IPEndPoint; the string and EndPoint forms yield sequences.
        /// </summary>
        IPEndPoint ConvertToIPEndPoint(NetworkEndPointDescriptor ep);

        /// <summary>
        /// The string form also takes an int defaultport and a forcedefault flag that is false when
        /// omitted.
        /// </summary>
        System.Collections.Generic.IEnumerable<System.Net.IPEndPoint> ConvertToIPEndPoint(string ep, int defaultport, bool forcedefault = false);

        System.Collections.Generic.IEnumerable<IPEndPoint> ConvertToIPEndPoint(System.Net.EndPoint ep);

        QUASADEX.Interfaces.ICubeClusterNode ConvertToCubeClusterNode(IExecutionContext ec, object argument);

        QUASADEX.Interfaces.ICubeReportSource ConvertToCubeReportSource(QUASADEX.IExecutionContext ec, object argument);

        Communication.Interfaces.ISessionManager ConvertToSessionManager(global::QUASADEX.IExecutionContext ec, object argument);

        NetworkEndPointDescriptor EvaluateEndPoint(IExecutionContext ec, NetworkEndPointDescriptor ep);

        System.Collections.Generic.IEnumerable<ServiceLocator> EvaluateLocators(QUASADEX.IExecutionContext ec, System.Collections.Generic.IEnumerable<ServiceLocator> locators);

        NetworkEndPointDescriptor GetPublicEndPoint(QUASADEX.Commands.Network.CubeNetworkEndPointDescriptor endpoint);

        IUrlHandler ConvertToUrlHandler(IExecutionContext ec, object argument);

        IRouterNetworkEndPoint ConvertToRouterEndPoint(IExecutionContext ec, object argument);

        System.Collections.Generic.IEnumerable<System.Net.IPAddress> ConvertNameOrDottedIPToIPAddress(string argument, bool nothrow = false);
    }
}
