/*
 * Bottom layer of the ECAP protocol class stack. It declares the abstract state, key,
 * sequence-counter and protection members that the higher levels implement. It also provides
 * per-instance numbering, trace helpers and the dispose pattern. Each instance gets a process-wide
 * id used in ToString, which prefixes every trace line, and trace output is gated by ClassTrace
 * flags keyed on marker types.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Common;
using Security.Diagnostics;
using Security.ECAP.Elements;
using Security.ECAP.Messages;
using Security.ECAP.States;
using Security.Interfaces;

namespace Security.ECAP.Implementation {
    // Abstract Level 00
    internal abstract class ECAProtocol00Abstract:ISecurityProtocolTerminal {
        /// <summary>
        /// Assigned once from _idseed in the constructor.
        /// </summary>
        readonly Int32 _id;

        protected Boolean WasDisposed {
            get; private set;
        }

        /// <summary>
        /// Shared by all instances and incremented atomically, so concurrent constructions get
        /// distinct ids; the first instance gets 1.
        /// </summary>
        static Int32 _idseed;

        public abstract SecurityProtocolDisposition Disposition {
            get;
        }

        public abstract Object Identifier {
            get;
        }

        protected Boolean ShowIO {
            get { return Common.ClassTrace.IsTraceEnabled(typeof(ECAProtocolIOTraceFlag)); }
        }

        protected Boolean Verbose {
            get { return Common.ClassTrace.IsTraceEnabled(typeof(ECAProtocolVerboseTraceFlag)); }
        }

        /// <summary>
        /// Key-store tracing follows the verbose flag.
        /// </summary>
        protected Boolean ShowStore {
            get { return Verbose; }
        }

        public abstract Boolean IsClient {
            get;
        }

        public abstract ISecurityPrincipal Local {
            get;
        }

        protected abstract ISecurityProtocolProtection Protection {
            get;
        }

        public abstract Object ProtectionSelector {
            get;
        }

        public abstract ISecurityPrincipal Remote {
            get;
        }

        /// <summary>
        /// Ephemeral key pair slots: the server stores the peer's loaded key in R1 and its own
        /// created key in R2.
        /// </summary>
        public abstract Key R1 {
            get; protected set;
        }

        public abstract Key R2 {
            get; protected set;
        }

        protected abstract Int64 SequenceInput {
            get;
        }

        protected abstract Int64 SequenceOutput {
            get;
        }

        public abstract Key Secret {
            get; protected set;
        }

        protected abstract IServiceProvider SP {
            get;
        }

        protected abstract ProtocolState State {
            get;
        }

        public abstract Byte[] Tweak {
            get; set;
        }

        public override String ToString() {
            return GetType().Name+"("+_id+")";
        }

        protected void Warning(string message) {
            Common.Log.Warning("{0}",message);
        }

        /// <summary>
        /// Builds and submits a debug entry only when condition holds; the overload below passes
        /// Verbose.
        /// </summary>
        protected void Trace(Boolean condition,String message,params Object[] data) {
            if(condition)
                Common.Log.CreateDebug().WithHeader("[{0,-30}] {1}",this,message).WithData(data).Submit();
        }

        protected void Trace(String message,params Object[] data) {
            Trace(Verbose,message,data);
        }

        /// <summary>
        /// Logs the incoming message type with the input sequence number when IO tracing is on.
        /// </summary>
        protected void TraceReceive(Object m) {
            if(ShowIO)
                Common.Log.Debug("["+ToString().PadRight(30)+"] ==> {0,-3} {1}",SequenceInput,m.GetType().Name);
        }

        /// <summary>
        /// Prints SequenceOutput-1; with the counter at 5, the line shows 4.
        /// </summary>
        protected void TraceSend(Object m) {
            if(ShowIO)
                Common.Log.Debug("["+ToString().PadRight(30)+"] <== {0,-3} {1}",SequenceOutput-1,m.GetType().Name);
        }

        protected ECAProtocol00Abstract() {
            _id=Interlocked.Increment(ref _idseed);
        }

        public abstract void SetParameter(String key,Object value);

        public abstract Object Start();

        public abstract Object Process(Object m);

        public abstract Object GetResult(String key);

        protected abstract void ProcessProtectionSelector(ProtectionSelectorElement selector);

        /// <summary>
        /// Calls the overridable Dispose(true) and suppresses finalization; WasDisposed becomes
        /// true only after that cleanup returns without throwing.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
            WasDisposed=true;
        }

        protected virtual void Dispose(Boolean disposing) {
        }

        /// <summary>
        /// End of the parameter chain. Returning false means no level recognized the key, which
        /// SetParameter turns into an ArgumentException.
        /// </summary>
        protected virtual Boolean OnParameterSet(string key,Object value) {
            return false;
        }
    }
}
