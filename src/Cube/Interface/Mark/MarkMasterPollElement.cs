/*
 * Mark element for a master poll, addressed to exactly one affected node.
 */
using Cube.Interface.Network;

namespace Cube.Interface.Mark {
  public class MarkMasterPollElement : MarkResultElement {
    public override MarkCode Code => MarkCode.MasterPoll;

    public MarkMasterPollElement(Address affected)
    {
      Addresses = new[] { affected };
    }
  }
}
