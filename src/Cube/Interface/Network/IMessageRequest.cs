namespace Cube.Interface.Network { public interface IMessageRequest : IMessage, IAnnotationContainer { } }
