namespace Cube.Interface.Network { public interface IOperationMessageMap { bool OnMessageSent(IMessage message); System.Collections.Generic.IEnumerable<long> GetOutstandingMessages(); } }
