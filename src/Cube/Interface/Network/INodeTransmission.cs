namespace Cube.Interface.Network { public interface INodeTransmission { INodeTransmissionState TransmissionState { get; } } }
