namespace Cube.Interface.Network { public interface IMessageWithStatusCode : IMessage, IAnnotationContainer { TransmissionStatusCode Code { get; } } }
