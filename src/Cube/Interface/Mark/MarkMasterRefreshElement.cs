/*
 * Mark element for a master refresh; Addresses stays null unless set.
 */
using Cube.Interface.Messages;
using Cube.Interface.Network;

namespace Cube.Interface.Mark {
  public class MarkMasterRefreshElement : MarkResultElement {
    public override MarkCode Code => MarkCode.MasterRefresh;
  }
}
