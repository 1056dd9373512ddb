using System.Collections.Generic;
using Cube.Interface.Network;

namespace Cube.Interface.Consensus
{
    /* --------------------------------------------------------------------- */
    /// 
    /// ICycle
    /// 
    /// <summary>
    /// 相対マスター判定後にスロットに生成する順序リストであるサイクルについて、
    /// ID 情報と所属するノードの一覧を持つサイクルクラスのインターフェースです。
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface ICycle {
        /// <summary>
        /// Gets the identifier for the cycle.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Tag is a numeric tag of the cycle, separate from ID.
        /// </summary>
        long Tag { get; }

        /// <summary>
        /// Gets the address collection for the cycle.
        /// </summary>
        IEnumerable<Address> Members { get; }

        /// <summary>
        /// Gets the number of addresses for the cycle.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a value indicating whether the cycle is a member of the
        /// specified address.
        /// </summary>
        bool Contains(Address a);
    }
}
