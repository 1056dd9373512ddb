/*
 * Declares a channel status type that has no members, only a default constructor.
 */
namespace DORLERIA.Publications.Data
{
    public class ChannelStatus
    {
        public ChannelStatus()
        {

        }
    }
}
