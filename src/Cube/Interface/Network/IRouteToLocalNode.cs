namespace Cube.Interface.Network { public interface IRouteToLocalNode : IRouteToNode, IRoute { INode Node { get; } } }
