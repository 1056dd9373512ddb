namespace Cube.Interface.Network { public interface INodeEndPoints { System.Collections.Generic.IEnumerable<CommunicationEndPoint> GetEndPoints(); } }
