namespace Cube.Interface.Network { public interface IMessagePreferResponseRoute : IConsecutiveMessage, IMessage, IAnnotationContainer { bool UseResponseRoute { get; set; } } }
