using System.Collections.Generic;
using System.Diagnostics;
using Cube.Interface.Consensus;
using Cube.Interface.Mark;
using Cube.Interface.Network;

namespace Cube.Interface.Consensus
{
    /* --------------------------------------------------------------------- */
    /// 
    /// IMarkContext
    /// 
    /// <summary>
    /// Provides functions for cooperative operations for a particular markup
    /// request.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IMarkContext {
        /// <summary>
        /// Gets a value indicating whether this markup request can be
        /// completed.
        /// </summary>
        bool CanComplete { get; }

        /// <summary>
        /// The code for the completion characteristics context required by the caller.
        /// </summary>
        MarkCode Code { get; }

        /// <summary>
        /// The identifier under which this mark is counted.
        /// </summary>
        string CounterIdentifier { get; }

        /// <summary>
        /// Timing information for evaluation and metrics gathering
        /// </summary>
        Stopwatch Duration { get; }

        /// <summary>
        /// The nodes that failed. HasFailedNodes reports whether there are any.
        /// </summary>
        IEnumerable<Address> FailedNodes { get; }

        /// <summary>
        /// Retrieves a value indicating whether there are remote transaction
        /// requests in process as part of the consensus process.
        /// </summary>
        bool HasPending { get; }

        /// <summary>
        /// Retrieves a value indicating whether the light node transaction
        /// has reported exception information
        /// </summary>
        bool HasFailedNodes { get; }

        /// <summary>
        /// Markup result
        /// </summary>
        MarkStatus Result { get; }

        /// <summary>
        /// Indicates whether verbose messages should be displayed by markup operation.
        /// </summary>
        bool ShowVerbose { get; }

        /// <summary>
        /// Retrieves an object used to acquire strings that can be appended to general
        /// context outputs.
        /// </summary>
        string[] DebugTags { get; }

        /// <summary>
        /// Retrieves a value indicating whether a non-transactional request
        /// can be ignored.
        /// </summary>
        bool MayFail { get; }

        void ConsensusCompleted();

        /// <summary>
        /// Registers a pending request. The return value reports whether it was added.
        /// </summary>
        bool AddPending(IMessage message);

        void AddResponse(IMessage message);

        /// <summary>
        /// The sequence ties the message to a request. With keep set, the message is retained.
        /// </summary>
        bool Receive(long sequence, IMessage message, bool keep = false);

        /// <summary>
        /// The return value reports whether the failure was handled.
        /// </summary>
        bool TransmissionFailed(IMessage original, TransmissionStatus status);

        void Cancel();

        /// <summary>
        /// Completes the mark. The return value is only meaningful when CanComplete holds.
        /// </summary>
        bool Complete();

        void Trace(string message);

        string ToDebugString();
    }
}
