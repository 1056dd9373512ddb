namespace Cube.Interface.Network { public interface IMessageWithRouting : IMessage, IAnnotationContainer { Cube.Interface.Consensus.IRoutingEntry Routing { get; } } }
