/*
 * Master list helpers: the position of an address, or -1 when it is absent or Members is null, and
 * equality by Sequence plus member order.
 */
using System.Linq;
using Cube.Interface.Consensus;
using Cube.Interface.Network;

namespace Cube.Extensions {
  public static class IMasterListExtensions {
    public static int IndexOf(this IMasterList ml, Address a) {
      if (ml.Members != null) {
        for (var i = 0; i < ml.Members.Length; i++) {
          if (ml.Members[i] == a) return i;
        }
      }

      return -1;
    }

    public static bool IsEqualTo(this IMasterList left, IMasterList right) {
      return left.Sequence == right.Sequence 
        && left.Members.SequenceEqual(right.Members);
    }
  }
}
