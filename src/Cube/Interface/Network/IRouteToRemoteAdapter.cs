namespace Cube.Interface.Network { public interface IRouteToRemoteAdapter : IRouteToAdapter, IRoute, IRemoteRoute { NetworkProtocolIdentifier SupportedProtocols { get; } } }
