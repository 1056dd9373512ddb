namespace Cube.Interface.Network { public interface IMessageWithConsensusKey : IMessage, IAnnotationContainer { byte[] Key { get; } } }
