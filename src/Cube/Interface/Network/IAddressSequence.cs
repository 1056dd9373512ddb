namespace Cube.Interface.Network { public interface IAddressSequence { System.Collections.Generic.IEnumerable<Address> GetNext(System.Func<Address, Cube.Consensus.States.CyclePriority> filter); } }
