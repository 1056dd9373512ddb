using Common;
using System;

namespace DORLERIA.Interfaces
{
    /// <summary>
    /// Only AsyncTransfer, OnElementsAdded and OnTransferCompleted are read by the write path shown
    /// here.
    /// </summary>
    public class WriteOptions 
    {
        public bool IgnoreIneffectiveDeletes { get; set; }        

        /// <summary>
        ///  Forces use of the change time specified in the written changeset.
        /// </summary>
        public bool ForceChangeSetChangeTime { get; set; }

        public bool NoTransfer { get; set; }

        /// <summary>Value that is stored by transfer work, which can be used by namespaces to pass
        /// additional context to completion events.</summary>
        public object TransferContext { get; set; }
        /// <summary>
        /// When true, Write may return before the transfer completes; OnTransferCompleted signals
        /// the end.
        /// </summary>
        public bool AsyncTransfer { get; set; }

        public Action OnElementsAdded { get; set; }

        public Action OnTransferCompleted { get; set; }
        public object Origin { get; set; }
    }
}
