namespace Cube.Interface.Monitoring { public interface IMonitorSupport { string Path { get; } } }
