namespace Cube.Interface.Network { public interface IMessageWithSession : IMessage, IAnnotationContainer { long SessionID { get; } } }
