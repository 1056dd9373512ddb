namespace Cube.Interface.Network { public interface INodeQuality { Address Address { get; } bool IsDefect { get; } } }
