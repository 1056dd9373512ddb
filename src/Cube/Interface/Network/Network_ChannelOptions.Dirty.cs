/*
 * Plain flags describing a channel: incoming, persistent, and storage member.
 */
namespace Cube.Interface.Network
{
    public class ChannelOptions
    {
        public bool Incoming;
        public bool IsPersistent;
        public bool IsStorageMember;
    }
}
