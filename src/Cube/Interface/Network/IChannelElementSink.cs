namespace Cube.Interface.Network { public interface IChannelElementSink { void QueueElement(ISegmentElement element); void SynchronizeCache(); } }
