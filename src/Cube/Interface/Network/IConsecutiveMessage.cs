namespace Cube.Interface.Network { public interface IConsecutiveMessage : IMessage, IAnnotationContainer { long ReplyTo { get; } } }
