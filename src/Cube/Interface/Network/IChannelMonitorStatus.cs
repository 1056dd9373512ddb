namespace Cube.Interface.Network { public interface IChannelMonitorStatus : IChannel, IChannelElementSink { System.DateTime LastRemoteLifeSign { get; } void OnMonitorDeadReport(); } }
