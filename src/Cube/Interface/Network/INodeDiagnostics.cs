namespace Cube.Interface.Network { public interface INodeDiagnostics { object DebugState { get; } } }
