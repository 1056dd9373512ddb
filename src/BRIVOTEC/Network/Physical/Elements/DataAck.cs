/*
 * Holds a buffer-space count capped at ushort.MaxValue, so 70000 becomes 0xFFFF; ToString shows it
 * as four hex digits.
 */
namespace BRIVOTEC.Network.Physical.Elements
{
  internal class DataAck
  {

    public ushort BufferAvailable { get; }

    public DataAck(int bytesavailable)
    {
      this.BufferAvailable = (bytesavailable < ushort.MaxValue) ? (ushort)bytesavailable : ushort.MaxValue;
    }

    public override string ToString() => GetType().Name + "(0x" + this.BufferAvailable.ToString("X4") + ")";
  }
}
