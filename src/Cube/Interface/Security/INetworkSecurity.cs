namespace Cube.Interface.Security { public interface INetworkSecurity { INodeSecurity OpenNodeSecurity(string qname); } }
