using Common;
using Cube.Interface.Events;
using Security;

namespace Cube.Interface.Network
{
    /// <summary>
    /// Encapsulates IAdapter control-event parameters.
    /// </summary>
    public class AdapterConnectParameters
    {
        /// <summary>
        /// Options handed to the adapter when it connects.
        /// </summary>
        public AdapterChannelOptions Options;
        public bool IsStorageMember;
    }

    /// <summary>
    /// Contains event data for a IAdapter.
    /// </summary>
    public class AdapterManagementKeyEventArgs : AdapterEventArgs
    {
        /// <summary>
        /// Gets the management key.
        /// </summary>
        public byte[] ManagementKey;
    }

    /// <summary>
    /// Provides data for validation events.
    /// </summary>
    public class AdapterValidationEventArgs : AdapterEventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the AdapterValidationEventArgs class.
        /// </summary>
        public AdapterValidationEventArgs(ISecurityPrincipal principal)
        {
            // The event code is fixed to ValidateAddress. Handlers report back through Handled and
            // Accepted.
            Code = AdapterEventCode.ValidateAddress;
            Principal = principal;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Gets or sets the value indicating whether the event is handled.
        /// </summary>
        public bool Handled;

        /// <summary>
        /// Gets or sets the value indicating whether the target connection is accepted.
        /// </summary>
        public bool Accepted;

        /// <summary>
        /// Gets the principal to be validated.
        /// </summary>
        public readonly ISecurityPrincipal Principal;

        #endregion
    }

    /// <summary>
    /// Carries a channel together with the event code that describes what happened to it.
    /// </summary>
    public class AdapterChannelEventArgs : AdapterEventArgs
    {
        public AdapterChannelEventArgs(AdapterEventCode code, IChannel channel)
        {
            Code = code;
            Channel = channel;
        }

        public IChannel Channel { get; private set; }
    }

    public class AdapterBroadcastFilterArgs : AdapterEventArgs
    {
        #region Constructors

        /// <summary>
        /// Route and message are stored without null checks.
        /// </summary>
        public AdapterBroadcastFilterArgs(IRoute route, IMessage message)
        {
            Route = route;
            Message = message;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Read from Route on every access, so it throws if Route is null.
        /// </summary>
        public Address Destination => Route.Destination; 
        public IMessage Message { get; }
        public IRoute Route { get; }
        /// <summary>
        /// Filter handlers set Handled and Accepted to report their decision.
        /// </summary>
        public bool Handled { get; set; }
        public bool Accepted { get; set; }

        #endregion
    }
}
