namespace Cube.Interface.Network { public interface IMessageAuthenticationError : IMessage, IAnnotationContainer { } }
