namespace Cube.Interface.Network { public interface IMessageToAcknowledgeConditionally { bool WantAck { get; } } }
