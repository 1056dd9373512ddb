namespace Cube.Interface.Network { public interface IRouteToAdapter : IRoute { } }
