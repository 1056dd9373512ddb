namespace Cube.Interface.Network { public interface INodeAdapter : INode, Cube.Interface.Consensus.IObjectWithAddress { IAdapter PrimaryAdapter { get; } } }
