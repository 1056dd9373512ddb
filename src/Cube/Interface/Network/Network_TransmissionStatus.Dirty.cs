using Common;
using System;

namespace Cube.Interface.Network
{
    /// <summary>
    /// Encapsulates transmission status and origin.
    /// </summary>
    public class TransmissionStatus
    {
        #region Properties

        /// <summary>
        /// Gets the transmission status code.
        /// </summary>
        public TransmissionStatusCode Code => Status?.Code ?? _code;

        /// <summary>
        /// Gets a value indicating whether to succeed the transmission.
        /// </summary>
        public bool Success => Status is IAcknowledgeMessage;

        #endregion

        #region Constructors

        public TransmissionStatus(IMessage original, ITransmissionStatusMessage status)
        {
            // Reads status.Code before the null checks run, so a null status throws
            // NullReferenceException, not ArgumentNullException.
            _code = status.Code;
            Original = original ?? throw new ArgumentNullException();
            Status = status ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Leaves Status null, so Success is false and Code returns the code given here.
        /// </summary>
        public TransmissionStatus(IMessage original, TransmissionStatusCode code)
        {
            _code = code;
            Original = original ?? throw new ArgumentNullException();
        }

        #endregion

        #region Fields

        TransmissionStatusCode _code;

        /// <summary>
        /// Gets the original message object.
        /// </summary>
        public readonly IMessage Original;

        /// <summary>
        /// Gets the status message object.
        /// </summary>
        public readonly ITransmissionStatusMessage Status;

        #endregion
    }
}
