namespace Cube.Interface.Network { public interface IRemoteRoute : IRoute { IChannel Channel { get; } } }
