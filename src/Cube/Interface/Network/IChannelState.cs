namespace Cube.Interface.Network { public interface IChannelState { ChannelStateCode StateCode { get; } } }
