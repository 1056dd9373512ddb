/*
 * Adds classification helpers for ChannelStateCode values. Each helper tests the code against
 * fixed states and changes nothing.
 */
namespace Cube.Interface.Network
{
    #region ChannelStateCodeExtensions

    public static class ChannelStateCodeExtensions
    {
        public static bool IsClosed(this ChannelStateCode code)
        {
            return code == ChannelStateCode.Closed;
        }

        public static bool IsValid(this ChannelStateCode code)
        {
            // This relies on the enum's order: any value from zero up to Online counts as valid,
            // and anything past Online, or negative, does not.
            return code >= 0 && code <= ChannelStateCode.Online;
        }

        /// <summary>
        /// Four states count as setup: commitment, client setup, server setup, and client setup
        /// assigned.
        /// </summary>
        public static bool IsSetup(this ChannelStateCode code)
        {
            switch (code)
            {
                case ChannelStateCode.Commitment:
                case ChannelStateCode.SetupClient:
                case ChannelStateCode.SetupServer:
                case ChannelStateCode.SetupClientAssigned:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// IsClientSetup is a subset of IsSetup: only commitment and client setup, so server setup
        /// and client setup assigned return false here.
        /// </summary>
        public static bool IsClientSetup(this ChannelStateCode code)
        {
            switch (code)
            {
                case ChannelStateCode.Commitment:
                case ChannelStateCode.SetupClient:
                    return true;

                default:
                    return false;
            }
        }
    }

    #endregion
}
