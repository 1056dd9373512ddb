namespace Cube.Interface.Network { public interface INodeDisposition { NodeDisposition Disposition { get; } } }
