namespace Cube.Interface.Network { public interface IMessageForBroadcast : IMessage, IAnnotationContainer { Address[] AdapterAddressList { get; set; } } }
