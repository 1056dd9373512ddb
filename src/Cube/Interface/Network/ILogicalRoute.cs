namespace Cube.Interface.Network { public interface ILogicalRoute : IRoute { Address Via { get; } } }
