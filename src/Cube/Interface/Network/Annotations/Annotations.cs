/*
 * Defines annotations that can be attached to a message through IMessageAnnotation: one naming a
 * channel, one naming a route, and one holding diagnostic text. The origin and destination
 * variants add no members and differ only by type. Because ToString prints GetType().Name, trace
 * output still shows which kind was attached.
 */
using Common;

namespace Cube.Interface.Network.Annotations
{
    [ObjectDebugCompact]
    public abstract class ChannelAnnotation : IMessageAnnotation
    {
        #region Constructors

        public ChannelAnnotation(IChannel channel)
        {
            Channel = channel;
        }

        #endregion

        #region Object methods

        /// <summary>
        /// Prints, for example, "OriginChannelAnnotation([channel], remote)". The remote part is
        /// empty unless the channel is an IChannelPhysicalNetwork with a remote address, and a null
        /// channel prints as "[]".
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + "([" + Channel?.ToString() + "], " + (Channel as IChannelPhysicalNetwork)?.RemoteNetworkAddress?.ToString() + ")";
        }

        #endregion

        #region Attributes

        public IChannel Channel { get; }

        #endregion
    }

    public class DestinationChannelAnnotation : ChannelAnnotation
    {
        public DestinationChannelAnnotation(IChannel channel) : base(channel)
        {
        }
    }

    public sealed class OriginChannelAnnotation : ChannelAnnotation
    {
        public OriginChannelAnnotation(IChannel channel) : base(channel)
        {
        }
    }

    [ObjectDebugCompact]
    public abstract class RouteAnnotation : IMessageAnnotation
    {
        #region Constructors

        public RouteAnnotation(IRoute route)
        {
            Route = route;
        }

        #endregion

        #region Object methods

        public override string ToString()
        {
            // A null route prints as "[]".
            return GetType().Name + "([" + Route?.ToString() + "])";
        }

        #endregion

        #region Attributes

        public IRoute Route { get; }

        #endregion
    }

    public class DestinationRouteAnnotation : RouteAnnotation
    {
        public DestinationRouteAnnotation(IRoute route) : base(route)
        {
        }
    }

    /// <summary>
    /// Unlike the destination variant, this class is internal, so only this assembly can create
    /// origin route annotations.
    /// </summary>
    internal class OriginRouteAnnotation : RouteAnnotation
    {
        public OriginRouteAnnotation(IRoute route) : base(route)
        {
        }
    }

    public class DiagnosticAnnotation : IMessageAnnotation
    {
        public DiagnosticAnnotation(string message)
        {
            Message = message;
        }

        public override string ToString()
        {
            return GetType().Name + ": " + Message;
        }

        public string Message { get; }
    }
}
