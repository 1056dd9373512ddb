namespace Cube.Interface.Network { public interface IMessageClientRequest : IMessageRequest, IMessage, IAnnotationContainer { bool FromClient { get; } } }
