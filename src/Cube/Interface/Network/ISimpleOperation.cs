namespace Cube.Interface.Network { public interface ISimpleOperation : IOperation, System.IDisposable { void Begin(INode initiator); } }
