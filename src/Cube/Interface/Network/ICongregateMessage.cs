namespace Cube.Interface.Network { public interface ICongregateMessage : IMessage, IAnnotationContainer { Cube.Interface.Consensus.ICycle Cycle { get; } } }
