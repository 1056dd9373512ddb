namespace Cube.Interface.Network { public interface IAcknowledgeMessage : ITransmissionStatusMessage, IMessageWithStatusCode, IMessage, IAnnotationContainer { } }
