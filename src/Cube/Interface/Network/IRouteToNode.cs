namespace Cube.Interface.Network { public interface IRouteToNode : IRoute { } }
