namespace Cube.Interface.Network { public interface IMessageToAcknowledge { } }
