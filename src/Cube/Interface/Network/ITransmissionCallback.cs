namespace Cube.Interface.Network { public interface ITransmissionCallback { void TransmissionStarted(IMessage original); void TransmissionCompleted(TransmissionStatus status); } }
