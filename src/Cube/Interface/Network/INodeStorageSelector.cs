namespace Cube.Interface.Network { public interface INodeStorageSelector { System.Collections.Generic.IEnumerable<Address> GetAvailableLocations(int count); } }
