/*
 * Tracks how transmissions to one remote address fare, as seen from a transmission context.
 * ReportSuccess and ReportFailure update counters, the last-report time and a defect flag under
 * one lock. Only when the flag flips do they trace the change and, after leaving the lock, tell
 * the context if it is an INodeQualitySink. Failure codes pile up while the node is defect and are
 * cleared on recovery. The small data classes at the end are plain snapshots and event arguments.
 */
using Common;
using Cube.Diagnostics;
using System;
using System.Collections.Generic;

namespace Cube.Interface.Network
{
    public class NodeQuality : INodeQuality
    {
        #region Properties

        /// <summary>
        /// Computed on each read as failures divided by all reports; for example, 1 failure and 3
        /// successes give 0.25. Before any report the division is 0.0/0, which yields NaN.
        /// </summary>
        public double FailureRate => ComputeEffectiveRate();
        public Address Address { get; }
        private ITransmissionContext Context { get; }
        public Disposition Reason { get; private set; }

        /// <summary>
        /// The setter traces only when the value actually changes and does not notify the context.
        /// </summary>
        public bool IsActive
        {
            get => _isactive;
            set => SetActive(value);
        }

        /// <summary>
        /// An inactive node counts as defect even if its last report was a success.
        /// </summary>
        public bool IsDefect => _isdefect || !_isactive;
        public DateTime LastEvent => _lastreport;

        #endregion

        #region Constructors

        /// <summary>
        /// A null address throws; context is not checked. A new instance starts active and not
        /// defect, with empty counters and no codes.
        /// </summary>
        public NodeQuality(ITransmissionContext context, Address address)
        {
            Address = address ?? throw new ArgumentNullException();
            Context = context;
            _isactive = true;
            _isdefect = false;
            _codes = new HashSet<TransmissionStatusCode>();
        }

        #endregion

        #region Status message

        /// <summary>
        /// Either trace flag is enough to turn on the change messages.
        /// </summary>
        protected virtual bool Verbose => ClassTrace.IsTraceEnabled(
            typeof(CubeNodeQualityTraceFlag)
            )
            || ClassTrace.IsTraceEnabled(typeof(CubeNetworkWarningsTraceFlag))
            ;

        #endregion

        #region debug

        public override string ToString()
        {
            return "NQ(" + Context.Address.To7String() + ", " + Address.To7String() + ")";
        }

        private void Trace(string message)
        {
            Log.Debug("[{0,-30}] {1}", this, message);
        }

        /// <summary>
        /// A defect node is logged as a warning and lists the collected codes; an available node is
        /// logged as information, and the codes part is null, which concatenates as nothing.
        /// </summary>
        private void TraceChanged()
        {
            if (Verbose == false)
            {
                return;
            }

            var isdefect = IsDefect;

            Log.CreateDebug()
                .WithSeverity(isdefect ? LogSeverity.Warning : LogSeverity.Information)
                .WithHeader("M3252-02: CUBE node " + Context.Address.To7String() + " remote " + Address.To7String() + " is" + (isdefect ? " defect" : " available") + (isdefect ? " codes [" + _codes.ToSeparatorList() + "]" : null) + ".")
                .WithStackTrace()
                .Submit()
                ;
        }

        #endregion

        #region public functionality

        /// <summary>
        /// Repeated successes only raise the counter; a notification goes out only on the
        /// defect-to-available transition. NotifyParent runs after the lock is released, so the
        /// sink's callback never executes while holding _syncroot.
        /// </summary>
        public bool ReportSuccess(object origin, TransmissionStatusCode reason = TransmissionStatusCode.Unspecified)
        {
            var notify = false;
            var defectChanged = false;

            lock (_syncroot)
            {
                ++_numberofsuccesses;
                _lastreport = DateTime.UtcNow;
                defectChanged = SetDefect(false, origin, reason);
            }

            if (defectChanged)
            {
                NotifyParent();
            }
            return notify;
        }

        /// <summary>
        /// The code is added even when the node is already defect, so two failures with different
        /// codes leave both in _codes until a success clears them. Only the first failure after an
        /// available state notifies the context.
        /// </summary>
        public bool ReportFailure(object origin, TransmissionStatusCode code)
        {
            var notify = false;
            var defectChanged = false;

            lock (_syncroot)
            {
                ++_numberoffailures;
                _lastreport = DateTime.UtcNow;
                _codes.Add(code);
                defectChanged = SetDefect(true, origin, code);
            }

            if (defectChanged)
            {
                NotifyParent();
            }
            return notify;
        }

        /// <summary>
        /// Both callers hold _syncroot when calling this. It returns true only on a real transition
        /// and records the origin of that transition. Clearing the codes on recovery makes the next
        /// defect period start with an empty list.
        /// </summary>
        private bool SetDefect(bool defect, object origin, TransmissionStatusCode code)
        {
            var changed = false;
            if (_isdefect != defect)
            {
                _isdefect = defect;
                _lasteffectiveorigin = origin;
                if (_isdefect == false)
                {
                    _codes.Clear();
                }
                TraceChanged();
                changed = true;
            }
            return changed;
        }

        private void SetActive(bool value)
        {
            if (_isactive != value)
            {
                _isactive = value;
                TraceChanged();
            }
        }

        private double ComputeEffectiveRate()
        {
            var ops = _numberoffailures + _numberofsuccesses;
            return 1.0 * _numberoffailures / ops;
        }

        /// <summary>
        /// When the context does not implement INodeQualitySink, a change is traced but reported to
        /// no one.
        /// </summary>
        private void NotifyParent()
        {
            if (Context is INodeQualitySink p)
            {
                p.ReportQualityChange(this);
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Guards the counters, last-report time, defect flag and code set changed by the report
        /// methods.
        /// </summary>
        private readonly object _syncroot = new object();

        private DateTime _lastreport;
        private bool _isdefect;
        private bool _isactive;

        private long _numberoffailures;
        private long _numberofsuccesses;

        /// <summary>
        /// Holds the distinct failure codes seen since the node last became available; the HashSet
        /// drops duplicates.
        /// </summary>
        private readonly HashSet<TransmissionStatusCode> _codes;

        private object _lasteffectiveorigin;

        #endregion
    }

    /// <summary>
    /// Plain snapshot of addresses with their defect flags.
    /// </summary>
    public class NodeQualityCollection
    {
        public NodeQualityData[] Nodes;
    }

    public class NodeQualityData
    {
        public Address Address;
        public bool IsDefect;
    }

    /// <summary>
    /// Address and Code are fixed at construction; IsDefect and Handled are plain fields for later
    /// code to set.
    /// </summary>
    public class OperationNodeEventArgs
    {
        #region constructors

        public OperationNodeEventArgs(Address address, TransmissionStatusCode code)
        {
            Address = address;
            Code = code;
        }

        #endregion

        #region attributes

        public readonly Address Address;
        public readonly TransmissionStatusCode Code;
        public bool IsDefect;
        public bool Handled;

        #endregion
    }
}
