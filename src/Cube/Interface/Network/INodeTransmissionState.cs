namespace Cube.Interface.Network { public interface INodeTransmissionState { } }
