namespace Cube.Interface.Network { public interface INodeSelector { Address SelectRandomRoute(); } }
