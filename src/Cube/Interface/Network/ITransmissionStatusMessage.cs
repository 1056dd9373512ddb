namespace Cube.Interface.Network { public interface ITransmissionStatusMessage : IMessageWithStatusCode, IMessage, IAnnotationContainer { Address Issuer { get; } } }
