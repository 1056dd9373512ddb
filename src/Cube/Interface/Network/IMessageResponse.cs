namespace Cube.Interface.Network { public interface IMessageResponse : IMessage, IAnnotationContainer { } }
