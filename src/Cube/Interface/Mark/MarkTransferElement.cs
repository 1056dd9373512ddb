/*
 * Mark element whose code is chosen at construction instead of fixed by the type.
 */
using Cube.Interface.Network;

namespace Cube.Interface.Mark
{
  public class MarkTransferElement : MarkResultElement
  {
    public override MarkCode Code { get; }

    public MarkTransferElement(MarkCode code)
    {
      Code      = code;
    }
  }
}
