/*
 * Bit values for a status. MonitorRequest combines Request and Monitor, giving 5.
 */
namespace MIF.Data
{
    public enum MIStatusFlags
    {
        Request = 0x1,
        Provider = 0x2,
        Monitor = 0x4,
        MonitorRequest = Request | Monitor,
    }
}
