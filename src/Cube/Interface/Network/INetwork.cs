namespace Cube.Interface.Network { public interface INetwork { void Send(IMessage message); } }
