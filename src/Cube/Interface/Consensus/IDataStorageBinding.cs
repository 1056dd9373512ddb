using System;
using Cube.Interface;
using Cube.Interface.Network;
using Cube.Consensus;

namespace Cube.Interface.Consensus
{
    /* --------------------------------------------------------------------- */
    ///
    /// IDataStorageBinding
    ///
    /// <summary>
    /// Represents a storage allocation location at an object level within the
    /// cube supports the distributed storage distribution indicator of the object.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IDataStorageBinding {
        /// <summary>
        /// Flags hold the binding state, and Locations can be changed.
        /// </summary>
        StorageBindingFlags Flags { get; }
        Address[] Locations { get; set; }
        /// <summary>
        /// Generation distinguishes successive versions of a binding.
        /// </summary>
        long Generation { get; }
        long ContentLength { get; }
    }

    /* ----------------------------------------------------------------- */
    ///
    /// StorageBindingFlags
    ///
    /// <summary>
    /// Specifies the state of storage allocations
    /// </summary>
    ///
    /* ----------------------------------------------------------------- */
    public enum StorageBindingFlags
    {
        /// <summary>
        /// Each flag is a separate bit. ToBeRemoved (0x10000) lies beyond 16 bits, so the flags
        /// need an int to hold them.
        /// </summary>
        None = 0x0000,
        ToBeAdded = 0x0001,
        Unavailable = 0x8000,
        ToBeRemoved = 0x10000
    }
}
