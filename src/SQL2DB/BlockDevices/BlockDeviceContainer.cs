/*
 * Keeps many logical block-device files inside one physical container file by appending file
 * headers and data blocks to its end, and rebuilds per-file block maps from those records when the
 * container loads. Each public request is queued as an event, and its handler checks the current
 * state object; a caller blocked on a waitable event gets the result or the exception when the
 * handler completes it. Mounting or opening moves the container through Opening, Loading and
 * Ready. The physical file is opened on entering the open states and closed on leaving them, and
 * opens that arrive before Ready wait in a queue and are replayed on entering Ready. Reads seek
 * into stored data blocks, consolidation copies live data into a new file and swaps it in, and
 * protection headers found while loading switch later access to a ProtectedFileStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using Common;
using Common.Segmentation;
using Common.Stateful;
using SQL2DB.BlockDevices.Abstract;
using SQL2DB.BlockDevices.Protection;
using SQL2DB.BlockDevices.Data;
using SQL2DB.BlockDevices.Serialization;
using SQL2DB.Diagnostics;

namespace SQL2DB.BlockDevices
{
    //============================================================================================
    // BDCS
    //
    public abstract partial class BlockDeviceContainer : StatefulObject
    {
        //
        // BlockDeviceContainer states:
        protected class Opening : StateBase { public Opening() { } }
        /// <summary>
        /// Marker interfaces on the states drive the rules: IContainerOpen decides IsOpen and
        /// whether the physical file must be open, while ICanConsolidate and ICanProtect gate
        /// ProcessConsolidateBegin and ProcessProtection.
        /// </summary>
        protected class Loading : StateBase, IContainerOpen { public Loading() { } }
        protected class Ready : StateBase, IContainerOpen, ICanConsolidate, ICanProtect { public Ready() { } }
        protected class Closed : StateBase, ICanConsolidate { public Closed() { } }
        /// <summary>
        /// Previous is the state to return to when ProcessConsolidateEnd runs, either Ready or
        /// Closed, so consolidation can start from an open container or a closed one.
        /// </summary>
        protected class Consolidating : StateBase, IContainerOpen { public StateBase Previous; public Consolidating(StateBase previous) { Previous = previous; } }
        /// <summary>
        /// ProcessError creates this only once, so Error holds the first failure, and entering it
        /// completes every queued open with that error.
        /// </summary>
        protected class Failed : StateBase { public Failed(Exception error) { Error = error; } public Exception Error { get; } }
        //
        // BlockDeviceContainer events:
        protected class MountEvent : WaitableEventBase { public MountEvent() { } }
        /// <summary>
        /// Result is filled by OpenWork; while the container is still opening, the same event
        /// object sits in _openwaiters and is queued again on entering Ready.
        /// </summary>
        protected class OpenEvent : WaitableEventBase { public OpenEvent(string filename, DeviceKind character) { FileName = filename; Characteristics = character; } public readonly string FileName; public readonly DeviceKind Characteristics; public BlockDeviceFile Result; }
        protected class OpenPhysicalEvent : EventBase { public OpenPhysicalEvent() { } }
        protected class LoadEvent : EventBase { public LoadEvent() { } }
        /// <summary>
        /// ShouldConsolidate is true when loading added no file header, for example for a new empty
        /// container file.
        /// </summary>
        protected class HeadersEvent : EventBase { public HeadersEvent(bool shouldconsolidate) { ShouldConsolidate = shouldconsolidate; } public bool ShouldConsolidate { get; } }
        protected class ReadEvent : WaitableEventBase { public ReadEvent(BlockDeviceFile file, IOParameters io, DataBlock data) { File = file; Data = data; IO = io; } public readonly BlockDeviceFile File; public readonly IOParameters IO; public readonly DataBlock Data; }
        /// <summary>
        /// Result receives the appended DataBlock, whose CP and LBA later let ReadIO find the bytes
        /// again.
        /// </summary>
        protected class WriteEvent : WaitableEventBase { public WriteEvent(BlockDeviceFile file, IOParameters io) { File = file; IO = io; } public BlockDeviceFile File; public IOParameters IO; public DataBlock Result; }
        protected class ConsolidateBeginEvent : WaitableEventBase { public ConsolidateBeginEvent() { } }
        protected class ConsolidateTriggerEvent : EventBase { public ConsolidateTriggerEvent() { } }
        protected class ConsolidateEndEvent : EventBase { public ConsolidateEndEvent() { } }
        protected class ProtectionEvent : WaitableEventBase { public ProtectionEvent(ProtectionParameters p) { P = p; } public ProtectionParameters P { get; } }
        protected class CloseEvent : WaitableEventBase { public CloseEvent(BlockDeviceFile file) { File = file; } public readonly BlockDeviceFile File; }
        protected class DisposeEvent : EventBase { public DisposeEvent() { } }
        protected class ErrorEvent : EventBase { public ErrorEvent(Exception error) { Error = error; } public Exception Error { get; } }

        //--- fields

        private readonly Dictionary<int, BlockDeviceFile> _filesbyindex;
        /// <summary>
        /// Holds the same open files as the index map, but keyed by name; OpenWork, LoadFileHeader
        /// and CloseWork change both maps together so that lookups by name and by index agree.
        /// </summary>
        private readonly Dictionary<string, BlockDeviceFile> _filesbyname;
        /// <summary>
        /// Highest file index in use; Loading resets it to zero and Load raises it to the largest
        /// loaded index, so after loading indexes 1 and 3 the next new file gets 4.
        /// </summary>
        private int _lastfileindex;
        /// <summary>
        /// Per-instance counter for DataBlock.TS, raised before each write, so the first write in
        /// this instance gets TS 1.
        /// </summary>
        private int _lastblockts;
        /// <summary>
        /// Open requests that arrive during Opening or Loading wait here, are replayed on entering
        /// Ready, and are completed with the error on entering Failed.
        /// </summary>
        private readonly WaitableEventQueue<OpenEvent> _openwaiters;
        /// <summary>
        /// Built on first access from _securitymethodpreset, so the preset has to be stored before
        /// anything reads Protection.
        /// </summary>
        private readonly Lazy<ContainerProtection> _protection;
        /// <summary>
        /// Raw container file; it is non-null only while the state is an open state or during
        /// consolidation from Closed.
        /// </summary>
        private FileStream _physicalfile;
        /// <summary>
        /// Set once a verification header is read; UnderlayStream then returns this stream instead
        /// of the raw file.
        /// </summary>
        private ProtectedFileStream _protectedstream;
        private string _securitymethodpreset;

        //--- properties

        public bool CreateIf { get; set; }
        /// <summary>
        /// Fixed at false, so OnAllFilesClosed never queues a consolidation.
        /// </summary>
        public bool ConsolidateOnClose { get => false; }
        public string ContainerKey { get; } // = A 16 character base-32 checksum derived from the PhysicalPath
        public IEnumerable<BlockDeviceFile> Files { get => GetFiles(); }

        protected Stream UnderlayStream
        {
            get
            {
                // Only valid inside event processing; returns the protected stream when there is
                // one, otherwise the raw file, which is null outside the open states.
                Check(IsProcessing); var ps = _protectedstream as Stream; return ps ?? _physicalfile;
            }
        }

        protected bool IsProtectedStream { get => _protectedstream != null; }
        public string PhysicalPath { get; }

        internal ContainerProtection Protection { get => _protection.Value; }
        protected int ID { get; }
        public bool IsOpen { get => State is IContainerOpen; }
        public bool IsProtected { get => Protection.IsEnabled; }
        /// <summary>
        /// Fixed at false, so ProcessConsolidateBegin always fails, ProcessHeaders always goes
        /// straight to Ready, and ProtectionWork refuses a first key.
        /// </summary>
        public bool IsConsolidationEnabled { get => false; }
        

        //--- constructors

        public BlockDeviceContainer(string physicalpath)
        {
            // Interlocked keeps IDs distinct across threads; ToString shows the ID, as in a name
            // like "Derived(3)".
            ID = Interlocked.Increment(ref _idseed);
            PhysicalPath = physicalpath ?? throw new ArgumentNullException(nameof(physicalpath));
            // The key is "cs:" followed by the first 16 characters of ToBase32 of ToSHA256 over
            // "cs:" plus the path, so the same path always gives the same key.
            ContainerKey = "cs:" + ("cs:" + PhysicalPath).ToSHA256().ToBase32().Substring(0, 16);

            // By default a missing container file is created when it is opened; set this to false
            // to make a missing file an error.
            CreateIf = true;

            // The Lazy defers creating ContainerProtection until a protection header or request
            // first needs it.
            _protection = new Lazy<ContainerProtection>(ValidateProtection);
            _filesbyname = new Dictionary<string, BlockDeviceFile>();
            _filesbyindex = new Dictionary<int, BlockDeviceFile>();
            _openwaiters = new WaitableEventQueue<OpenEvent>();

            // bind

            AddHandler<MountEvent>(ProcessMount);
            // Handlers are bound by event type, so each QueueEvent call below reaches the matching
            // Process method.
            AddHandler<OpenEvent>(ProcessOpen);
            AddHandler<OpenPhysicalEvent>(ProcessOpenPhysical);
            AddHandler<LoadEvent>(ProcessLoad);
            AddHandler<HeadersEvent>(ProcessHeaders);
            AddHandler<ReadEvent>(ProcessRead);
            AddHandler<WriteEvent>(ProcessWrite);
            AddHandler<ConsolidateBeginEvent>(ProcessConsolidateBegin);
            AddHandler<ConsolidateTriggerEvent>(ProcessConsolidateTrigger);
            AddHandler<ConsolidateEndEvent>(ProcessConsolidateEnd);
            AddHandler<ProtectionEvent>(ProcessProtection);
            AddHandler<CloseEvent>(ProcessClose);
            AddHandler<DisposeEvent>(ProcessDispose);
            AddHandler<ErrorEvent>(ProcessError);
        }
        public override string ToString() => GetType().Name + "(" + ID.ToString() + ")";

        //--- diagnostics

        protected virtual bool Verbose { get => ClassTrace.IsTraceEnabled(typeof(BlockDeviceVerboseTraceFlag)); }
        protected virtual bool ShowLoading { get => ClassTrace.IsTraceEnabled(typeof(BlockDeviceLoadingTraceFlag)); }
        protected virtual bool ShowConsolidate { get => ClassTrace.IsTraceEnabled(typeof(BlockDeviceConsolidateTraceFlag)); }
        protected virtual bool ShowBlockWrite { get => ClassTrace.IsTraceEnabled(typeof(BlockDeviceWritingTraceFlag)); }
        /// <summary>
        /// Fixed at true, unlike the other flags, so protection traces do not depend on a trace
        /// flag.
        /// </summary>
        protected virtual bool ShowProtection { get => true; }
        protected virtual bool ShowIO { get => ClassTrace.IsTraceEnabled(typeof(BlockDeviceIOTraceFlag)); }
        protected override bool ShowEvents { get => ClassTrace.IsTraceEnabled(typeof(BlockDeviceEventsTraceFlag)); }
        protected override bool ShowState { get => ClassTrace.IsTraceEnabled(typeof(BlockDeviceStateTraceFlag)); }
        protected virtual bool ShowPhysicalFile { get => ClassTrace.IsTraceEnabled(typeof(BlockDevicePhysicalFileTraceFlag)); }

        private void TraceRead(BlockDeviceFile file, DataBlock data, byte[] buffer = null)
        {
            // Logs the file index, characteristic, LBA and payload position; with a buffer, at
            // most its first 64 bytes are dumped, 16 per row.
            if (ShowIO) Log
               .Create(LogSeverity.Verbose)
              .WithHeader($"----> R-DATA {file.FileIndex:D} {file.Characteristic,-8} {data.LBA:X8} {data.CP + data.HeaderLength:X8}")
              .WithData(null == buffer ? null : "\n" + HexDump.Convert(buffer, 0, Math.Min(buffer.Length, 64), 16))
              .Submit();
        }
        private void TraceWrite(BlockDeviceFile file, DataBlock data, byte[] buffer = null)
        {
            if (ShowIO) Log
               .Create(LogSeverity.Trace)
               .WithHeader($"<---- W-DATA {data.FileIndex} {file.Characteristic,-8} [{data.LBA:X8}..{(data.LBA + data.Length):X8}] @" + data.TS.ToString("D6"))
               .WithData(null == buffer ? null : "\n" + HexDump.Convert(buffer, 0, Math.Min(buffer.Length, 64), 16))
               .Submit();
        }

        /// <summary>
        /// Turns a failed condition into the RuntimeChecking failure, which the handlers catch and
        /// pass back to the waiting caller.
        /// </summary>
        protected void Check(bool condition, string message = null)
        {
            RuntimeChecking.Check(condition, message);
        }

        private FileStream ValidatePhysicalFileStream()
        {
            // The path is checked before any trace or open, so an empty path or a directory fails
            // with an ArgumentException.
            if (string.IsNullOrWhiteSpace(PhysicalPath)) throw new ArgumentException("E4273-10: BDCS physical path required.");
            if (Directory.Exists(PhysicalPath)) throw new ArgumentException("E4193-04: BDCS expected container file argument, not a directory.");
            Trace(ShowPhysicalFile, $"M4273-09: BDCS opening {PhysicalPath.Quote()} ...");
            // With CreateIf false, a missing file is an error; otherwise FileMode.OpenOrCreate
            // makes a new empty file.
            if (false == File.Exists(PhysicalPath) && false == CreateIf) throw new FileNotFoundException("E4336-18: BDCS container file " + PhysicalPath.Quote() + " was not found.");
            // FileShare.None keeps any other open of the container file out while this stream
            // lives, and the last argument opens it for asynchronous I/O.
            var fs = new FileStream(PhysicalPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 4096, true);
            Trace(Verbose, $"M4193-05: BDCS container {ContainerKey} {PhysicalPath.Quote()} ({fs.SafeFileHandle.DangerousGetHandle()}) opened.");
            return fs;
        }

        /// <summary>
        /// Lazy iterator that reads records from offset 0 to the end, feeding protection headers
        /// into Protection and returning every other record to the caller.
        /// </summary>
        private IEnumerable<BlockHeader> ValidateHeaders()
        {
            int count = 0;
            Check(IsProcessing);
            Check(!IsProtectedStream);
            Trace(Verbose, $"R4281-16: BDCS validating headers in state [{State}] ...");
            // Starts from the raw file, since a protected stream only begins after the first
            // verification header.
            UnderlayStream.Position = 0;
            while (UnderlayStream.Position < UnderlayStream.Length)
            {
                // Deserialize leaves the stream just after the record header, so a data block's
                // payload still lies ahead.
                var header = BlockSerializer.Deserialize(UnderlayStream);
                if (ShowLoading) Log
                   .Create(LogSeverity.Verbose)
                   .WithHeader("M4193-14: ====> " + (UnderlayStream is ProtectedFileStream ? "$" : "@") + header.CP.ToString("X8") + " [" + header?.ToString() + "]")
                   .WithFormattedData(header)
                   .Submit();
                count++;
                // A key header only registers a key; the stream switches only at a verification
                // header.
                if (header is ProtectionKeyHeader key) // add stage-1 of protection
                    Protection.Add(key);
                else if (header is ProtectionVerificationHeader vf) // add stage-2 of protection
                {
                    if (false == IsProtectedStream)
                    {
                        // The first verification header is read in plain form, and all later
                        // records come through the protected stream that OpenStream wraps around
                        // the raw file.
                        Protection.Add(vf, 0);
                        Trace(ShowProtection, $"M4248-07: BDCS protected section starts at 0x{_physicalfile.Position:X8}.");
                        _protectedstream = Protection.OpenStream(_physicalfile);
                    }
                    else
                    {
                        // A verification header met inside the protected section is registered as
                        // the second stage without switching streams again.
                        Protection.Add(vf, 1);
                    }

                }
                else
                {
                    // The payload is skipped only after the caller resumes the loop, so a caller
                    // must not move the stream between items; ConsolidateWork and
                    // ConsolidateReloadFiles avoid this by copying the records into a list first.
                    yield return header;
                    if (header is DataBlock data)
                        UnderlayStream.Seek(data.Length, SeekOrigin.Current);
                }
            }
            Trace(Verbose, $"M4193-20: BDCS container loaded {count} record(s).");
        }
        /// <summary>
        /// Called once by the Lazy, so a preset stored after the first Protection access has no
        /// effect.
        /// </summary>
        private ContainerProtection ValidateProtection()
        {
            return new ContainerProtection(_securitymethodpreset);
        }
        protected override void Dispose(bool disposing)
        {
            // Only queues the event and does not wait, so the container reaches Final when the
            // queue processes it.
            QueueEvent(new DisposeEvent());
        }

        //--- requests

        public void Mount()
        {
            // Blocks until ProcessMount completes; the mount returns before loading finishes,
            // because Opening moves on through further queued events.
            QueueEvent(new MountEvent()).WaitAndValidate();
        }
        public BlockDeviceFile Open(string filename, DeviceKind character = DeviceKind.DATA)
        {
            // Blocks until the file is returned or opening fails; during Opening or Loading this
            // includes waiting for Ready.
            return QueueEvent(new OpenEvent(filename, character)).WaitAndValidate().Result;
        }
        public void Close(BlockDeviceFile file)
        {
            QueueEvent(new CloseEvent(file)).WaitAndValidate();
        }
        public void Read(BlockDeviceFile file, IOParameters io, DataBlock data)
        {
            // Checked on the caller's thread before queuing, so a block from another file fails at
            // once.
            RuntimeChecking.Check(file.FileIndex == data.FileIndex);
            QueueEvent(new ReadEvent(file, io, data)).WaitAndValidate();
        }
        public DataBlock Write(BlockDeviceFile file, IOParameters p)
        {
            return QueueEvent(new WriteEvent(file, p)).WaitAndValidate().Result;
        }
        public void Consolidate()
        {
            QueueEvent(new ConsolidateBeginEvent()).WaitAndValidate();
        }
        public void SetProtection(ProtectionParameters pp)
        {
            // Null is rejected before queuing, so ProcessProtection can read e.P without a check.
            pp = pp ?? throw new ArgumentNullException(nameof(pp));
            QueueEvent(new ProtectionEvent(pp)).WaitAndValidate();
        }
        protected override void OnStateChanged(StateBase sold, StateBase snew)
        {
            base.OnStateChanged(sold, snew);
            // Only a change between non-open and open states touches the file, so going from
            // Loading to Ready or from Ready to Consolidating leaves it open.
            bool oldopen = sold is IContainerOpen, newopen = snew is IContainerOpen;
            if (!oldopen && newopen) CheckPhysicalFile();
            else if (oldopen && !newopen) ClosePhysicalFile();
        }
        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);
            // Each state kicks off its next step by queuing an event, so Opening opens the file,
            // Loading reads it, Ready replays waiting opens and Consolidating starts the rewrite.
            if (snew is Opening)
                QueueEvent(new OpenPhysicalEvent());
            else if (snew is Loading)
            {
                // Resetting before the load lets Load rebuild the counter as the largest loaded
                // index.
                _lastfileindex = 0; QueueEvent(new LoadEvent());
            }
            else if (snew is Ready)
                _openwaiters.Requeue(e => QueueEvent(e));
            else if (snew is Consolidating)
                QueueEvent(new ConsolidateTriggerEvent());
            else if (snew is Failed f)
            {
                // Completing the waiters here keeps opens queued during loading from blocking
                // forever after a failure.
                Warning(true, $"E4244-09: BDCS container " + ContainerKey.Quote() + $" failed [{f.Error.GetType().Name}]: " + f.Error.Message, f.Error);
                _openwaiters.Complete(f.Error);
            }
        }
        void OnAllFilesClosed()
        {
            // Entering Closed leaves the open states, so OnStateChanged closes the physical file.
            SetState(new Closed());
            if (ConsolidateOnClose)
                QueueEvent(new ConsolidateBeginEvent());
        }

        //--- handler Event

        private void ProcessMount(MountEvent e)
        {
            Exception error = null;
            // Mount in any other state just completes, so a second mount while open is harmless.
            if (State is Initial || State is Closed)
            {
                SetState(new Opening());
            }
            e.Complete(error);
        }
        private void ProcessOpen(OpenEvent e)
        {
            bool paused = false;
            Exception error = null;
            try
            {
                // An open on an unmounted or closed container mounts it first; the state then
                // becomes Opening, so the event is parked in the next branch.
                if (State is Initial || State is Closed)
                {
                    SetState(new Opening());
                }
                // A parked event is left incomplete here and is completed when it is replayed in
                // Ready or when the container fails.
                if (State is Opening || State is Loading)
                { _openwaiters.Enqueue(e); paused = true; }
                else if (State is Ready)
                { paused = OpenWork(e); }
                else throw new InvalidOperationException($"E4243-10: open not allowed in state [{State}].");
            }
            catch (Exception x)
            { error = x; }
            // OpenWork completes the event itself and returns true, so paused also stops a second
            // completion.
            if (!paused) e.Complete(error);
        }
        private void ProcessOpenPhysical(OpenPhysicalEvent e)
        {
            try
            {
                if (State is Opening)
                {
                    // Open errors turn into Failed through ErrorEvent, because no caller waits
                    // directly on this event.
                    OpenPhysicalFile(); SetState(new Loading());
                } 
                else ReportUnhandledEvent(e);
            }
            catch (Exception x) { QueueEvent(new ErrorEvent(x)); }
        }
        private void ProcessLoad(LoadEvent e)
        {
            try
            {
                // Load consumes the lazy header reader and queues HeadersEvent; a failure anywhere
                // goes through ErrorEvent to Failed.
                if (State is Loading)
                { Load(ValidateHeaders()); }
                else ReportUnhandledEvent(e);
            }
            catch (Exception x)
            {
                Warning(true, "E4243-14: BDCS container " + ContainerKey + $" loading failed [{x.GetType().Name}]: " + x.Message, Log.GetStackTrace());
                QueueEvent(new ErrorEvent(x));
            }
        }
        private void ProcessHeaders(HeadersEvent e)
        {
            if (State is Loading)
            {
                // With consolidation disabled, this always leads to Ready, even for an empty
                // container.
                if (e.ShouldConsolidate && IsConsolidationEnabled)
                {
                    SetState(new Consolidating(new Ready()));
                }
                else
                {
                    SetState(new Ready());
                }
            }
            else ReportUnhandledEvent(e);
        }
        private void ProcessRead(ReadEvent e)
        {
            Exception error = null;
            try
            {
                // Reads are served only in Ready; in any other state, the caller gets an
                // InvalidOperationException.
                if (State is Ready)
                {
                    ReadWork(e);
                }
                else throw new InvalidOperationException($"E4243-17: container read fails in state [{State}].");
            }
            catch (Exception x) { error = x; }
            e.Complete(error);
        }
        private void ProcessWrite(WriteEvent e)
        {
            Exception error = null;
            try
            {
                if (State is Ready)
                {
                    WriteWork(e);
                }
                else throw new InvalidOperationException($"E4243-18: container write fails in state [{State}].");
            }
            catch (Exception x) { error = x; }
            e.Complete(error);
        }
        private void ProcessConsolidateBegin(ConsolidateBeginEvent e)
        {
            bool paused = false;
            Exception error = null ;
            try
            {
                // While IsConsolidationEnabled is false, every request stops here with this error.
                if (false == IsConsolidationEnabled)
                    throw new InvalidOperationException("E4328-32: consolidation disabled.");
                if (State is ICanConsolidate)
                {
                    // Starting from Closed needs the raw file opened first, because entering
                    // Consolidating calls CheckPhysicalFile.
                    if (false == State is IContainerOpen) OpenPhysicalFile();
                    SetState(new Consolidating(State));
                }
                else throw new InvalidOperationException($"E4243-18: container cannot consolidate in state [{State}].");
            }
            catch (Exception x)
            {
                error = x;
            }
            if (false == paused) e.Complete(error);
        }
        private void ProcessConsolidateTrigger(ConsolidateTriggerEvent e)
        {
            try
            {
                if (State is Consolidating)
                {
                    ConsolidateGuarded();
                }
                else ReportUnhandledEvent(e);
            }
            catch (Exception x) { QueueEvent(new ErrorEvent(x)); }
        }
        private void ProcessConsolidateEnd(ConsolidateEndEvent e)
        {
            // Returning to Closed leaves the open states again, so OnStateChanged closes the file
            // that consolidation opened.
            if (State is Consolidating c)
            {
                SetState(c.Previous);
            }
            else ReportUnhandledEvent(e);
        }
        private void ProcessProtection(ProtectionEvent e)
        {
            Exception error = null;
            try
            {
                // Before mounting, the method is stored ahead of ProtectionApply, because its
                // Protection access is what builds ContainerProtection from the preset.
                if (State is Initial)
                {
                    _securitymethodpreset = e.P.Method;
                    ProtectionApply(e);
                }
                else if (State is ICanProtect)
                {
                    ProtectionWork(e);
                }
                else throw new InvalidOperationException($"E4245-06: container can not protect in state [{State}].");
            }
            catch (Exception x) { error = x; }
            e.Complete(error);
        }
        private void ProcessClose(CloseEvent e)
        {
            Exception error = null;
            // Runs in any state; CloseWork alone decides whether the file belongs to this
            // container.
            try { CloseWork(e); }
            catch (Exception x) { error = x; }
            e.Complete(error);
        }
        private void ProcessDispose(DisposeEvent e)
        {
            // Setting Final once makes a repeated dispose a no-op.
            if (false == State is Final) SetState(new Final());
        }
        private void ProcessError(ErrorEvent e)
        {
            // A later error does not replace the first, so Failed.Error keeps the original cause.
            if (State is Failed) { } // preserve first error
            else SetState(new Failed(e.Error));
        }

        //--- handlers

        private BlockDeviceFile CreateBlockDeviceFile(string filename, int fileindex, DeviceKind character)
        {
            // Only TEMP gets a temporary file; every other kind is persistent and keeps its
            // characteristic.
            return character switch
            {
                DeviceKind.TEMP => new TemporaryBlockDeviceFile(this, filename, fileindex),
                _ => new PersistentBlockDeviceFile(this, filename, fileindex, character),
            };
        }

        //--- states
        //
        private void OpenPhysicalFile()
        {
            // Opening twice would leak the first stream, so the field must be null here.
            Check(_physicalfile == null);
            _physicalfile = ValidatePhysicalFileStream();
            Trace(Verbose, $"M4294-01: BDCS open {PhysicalPath.Quote()} ({_physicalfile.Length} bytes).");
        }
        private void CheckPhysicalFile()
        {
            // Confirms that an open state is never entered without a physical file.
            Check(_physicalfile != null);
        }
        private void ClosePhysicalFile()
        {
            try
            {
                Trace(ShowPhysicalFile, $"M4243-12: BDCS container {PhysicalPath.Quote()} closing ...");
                // Both closes sit in one try, so an error from either is only logged, and the
                // fields are still cleared below.
                _physicalfile?.Close();
                _protectedstream?.Close();
            }
            catch (Exception x)
            {
                Warning(true, $"W4243-12: physical file closing error.", x);
            }

            _protectedstream = null;
            _physicalfile = null;
        }
        private bool OpenWork(OpenEvent e)
        {
            var filename = e.FileName;
            var character = e.Characteristics;

            // The name decides identity: an existing name returns the same object, and a new one
            // gets the next index.
            if (false == _filesbyname.TryGetValue(filename, out var blockfile))
            {
                blockfile = CreateBlockDeviceFile(filename, ++_lastfileindex, character);
                _filesbyindex.Add(blockfile.FileIndex, blockfile);
                _filesbyname.Add(filename, blockfile);
                // The FileHeader is appended before returning, so a later load rebuilds this file
                // at the same index.
                WriteBlock(new FileHeader(blockfile.FileIndex, filename, character));
                Trace(Verbose, $"M4225-14: BDCS file #{blockfile.FileIndex} name {filename.Quote()} created.");
            }
            else
            {
                // Reopening an existing name with another DeviceKind fails the Check, which
                // ProcessOpen passes back to the caller.
                Check(character == blockfile.Characteristic, "E4225-13: attempt to open file with difference characteristics.");
            }
            // The result is set before completion, so the waiting Open call sees it.
            e.Result = blockfile;
            e.Complete(null);
            return true;
        }
        private void CloseWork(CloseEvent e)
        {
            var file = e.File;

            // A file not found at its index, or a different object there, fails the Check before
            // anything is removed.
            _filesbyindex.TryGetValue(file.FileIndex, out var o);
            Check(file == o, "E4243-09: file does not belong to container.");
            _filesbyindex.Remove(file.FileIndex);
            _filesbyname.Remove(file.Name);

            // Closing the last open file closes the whole container.
            if (0 == _filesbyindex.Count)
                OnAllFilesClosed();
        }
        private void ReadWork(ReadEvent e)
        {
            ReadIO(e.IO, e.Data);
            TraceRead(e.File, e.Data);
        }
        private void ReadIO(IOParameters io, DataBlock data)
        {
            Check(IsProcessing);
            // Payload start plus the offset within the block; for example, CP 0x100, HeaderLength
            // 0x20, LBA 0x1000 and FileOffset 0x1010 give position 0x130.
            UnderlayStream.Position = data.CP + data.HeaderLength + (io.FileOffset - data.LBA);
            BlockDeviceFOP.Read(UnderlayStream, io);
        }
        private void WriteWork(WriteEvent e)
        {
            var p = e.IO;
            var file = e.File;
            var buffer = p.Buffer;
            // Data from an unmanaged pointer is copied into a managed array so it can be
            // serialized. A managed buffer is used as it is when it holds just the written range,
            // as a stream's write at an offset does not.
            if (IntPtr.Zero != p.BufferPtr) { buffer = new byte[p.Length]; Marshal.Copy(p.BufferPtr, buffer, 0, p.Length); }
            else if (0 != p.BufferOffset || p.Length != buffer.Length) { buffer = new byte[p.Length]; Array.Copy(p.Buffer, p.BufferOffset, buffer, 0, p.Length); }
            // LBA is the file offset written to, and TS orders this block against earlier writes.
            var data = new DataBlock() { FileIndex = file.FileIndex, Length = p.Length, LBA = p.FileOffset, TS = ++_lastblockts };
            TraceWrite(file, data, buffer);
            WriteBlock(data, buffer); // notice; block position only valid on return...
            e.Result = data;
        }
        private void Load(IEnumerable<BlockHeader> headers)
        {
            // n counts only file headers added now, so a container with no headers reports
            // ShouldConsolidate.
            int n = 0;
            foreach (var item in headers)
            {
                if (item is StartingBlock) { }
                else if (item is FileHeader fh)
                {
                    // A second header with an index already loaded is ignored with a warning, so
                    // the first name and kind win.
                    if (!_filesbyindex.ContainsKey(fh.FileIndex))
                    {
                        LoadFileHeader(fh);
                        // Indexes may have gaps, so the maximum, not the count, decides the next
                        // index.
                        _lastfileindex = Math.Max(_lastfileindex, fh.FileIndex);
                        n++;
                    }
                    else Warning(true, $"W4244-10: BDCS duplicated file-header ignored.");
                }
                else if (item is DataBlock data) LoadData(data);
                else throw new NotSupportedException($"E4193-10: BDCS block [{item}] was not supported.");
            }
            // Queued rather than handled directly, so the move to Ready happens after this load
            // event finishes.
            QueueEvent(new HeadersEvent(0 == n));
        }
        private void LoadFileHeader(FileHeader fileheader)
        {
            var blockfile = CreateBlockDeviceFile(fileheader.FileName, fileheader.FileIndex, fileheader.Characteristic);
            _filesbyname.Add(blockfile.Name, blockfile);
            _filesbyindex.Add(blockfile.FileIndex, blockfile);
            Trace(ShowLoading, $"M4193-09: file {blockfile.Name.Quote()} added.");
        }
        private void LoadData(DataBlock data)
        {
            // A data block before its file header, or for an unknown index, throws and sends the
            // container to Failed.
            if (_filesbyindex.TryGetValue(data.FileIndex, out var file))
            {
                // Inserting into the segment map is what later lets reads find the newest bytes
                // for an offset.
                if (file is PersistentBlockDeviceFile pbdf)
                    pbdf.Map.Insert(data);
                else Check(false, $"E4227-03: cannot load blocks into temporary file.");
            }
            else throw new ApplicationException($"E4193-26: data block [{data}] bad file-index.");
        }

        /// <summary>
        /// Every record is appended at the end and flushed at once, so the file always grows and
        /// earlier records are never overwritten.
        /// </summary>
        private void WriteBlock(BlockHeader block, byte[] data = null)
        {
            Check(IsProcessing);
            UnderlayStream.Seek(0, SeekOrigin.End);
            BlockSerializer.Serialize(UnderlayStream, block, data);
            UnderlayStream.Flush();
            if (ShowBlockWrite) Log
               .Create(LogSeverity.Verbose)
              .WithHeader($"M4193-14: <==== " + ((UnderlayStream is ProtectedFileStream) ? "$" : "@") + block.CP.ToString("X8") + " [" + block + "] " + (data?.Length)+ " (" + UnderlayStream.Position + ")")
              .WithFormattedData(block)
              .Submit();
        }

        //--- consolidating ---

        private class ConsolidationEntry
        {
            /// <summary>
            /// Groups one file's header with a fresh segment map built only from the blocks read
            /// during consolidation.
            /// </summary>
            public ConsolidationEntry(FileHeader fileheader)
            {
                Header = fileheader;
                Map = new BlockDeviceSegmentMap();
            }
            public BlockDeviceSegmentMap Map { get; }
            public FileHeader Header { get; }
            public int Count { get => Map.SegmentCount; }
        }
        private void ConsolidateGuarded()
        {
            try
            {
                Trace(ShowConsolidate, "M4244-13: container " + ContainerKey + " consolidating with " + _filesbyindex.Count + " file(s) open ...");
                // Cryptograms are generated before the rewrite, so the protection headers written
                // into the new file are current.
                Protection.GenerateCryptograms();
                ConsolidateWork();
            }
            catch (Exception x)
            {
                QueueEvent(new ErrorEvent(x));
            }
        }
        private void ConsolidateWork()
        {
            Check(IsProcessing); Check(IsOpen);
            BlockHeader[] allblocks;
            var filemap = new SortedDictionary<int, ConsolidationEntry>();
            // Any old .cda file is deleted first, because File.Open with CreateNew fails if one
            // exists.
            var temporaryname = ValidateConsolidationTemporaryFile();
            // The records are copied into an array, because ConsolidateFile later moves
            // UnderlayStream while copying payloads.
            allblocks = ValidateHeaders().ToArray();
            using (var destination = File.Open(temporaryname, FileMode.CreateNew))
            {
                Stream output = destination;
                // Key headers and the first verification header are written in plain form; output
                // then switches to the protected stream, as ValidateHeaders expects when reading.
                if (IsProtected)
                {
                    Check(Protection != null, "E4245-09: protection required.");

                    foreach (var s in Protection.Entries)
                    {
                        ConsolidateWriteBlock(output, s.Header);
                    }
                    ConsolidateWriteBlock(output, Protection.CreateVerificationHeader(1));
                    output = Protection.OpenStream(destination);
                }
                // The second verification header is the first record inside the protected section.
                if (IsProtected)
                    ConsolidateWriteBlock(output, Protection.CreateVerificationHeader(2));
                foreach (var b in allblocks) // pass-all, selectively save, remap file-based
                {
                    // Starting blocks and file headers are copied as they are, while data blocks
                    // only feed the maps and are written afterwards by ConsolidateFile.
                    if (b is StartingBlock sb) { ConsolidateWriteBlock(output, sb); continue; }
                    else if (b is ProtectionVerificationHeader) continue;
                    else if (b is FileHeader fh)
                    {
                        filemap[fh.FileIndex] = new ConsolidationEntry(fh);
                        ConsolidateWriteBlock(output, fh);
                        continue;
                    }
                    else if (b is DataBlock block) { filemap[block.FileIndex].Map.Insert(block); continue; }
                    throw new NotSupportedException($"E4245-23: container block [{b}] was not accepted.");
                }
                // SortedDictionary writes the files in index order, and files without data keep
                // only their header.
                foreach (var e in filemap.Values)
                    if (0 < e.Count) ConsolidateFile(output, e);
            }
            // Swapping in the new file needs the destination stream closed, which the using block
            // above has done.
            ConsolidateInstallReplacement(temporaryname);
            ConsolidateReloadFiles();
            Trace(Verbose, $"R4244-14: container " + ContainerKey + " consolidation completed.");
            // Queued, so the return to the previous state happens after this handler ends.
            QueueEvent(new ConsolidateEndEvent());
        }
        private void ConsolidateWriteBlock(Stream destination, BlockHeader header)
        {
            // The position is taken before serializing, so the trace shows where the record
            // starts.
            var cp = destination.Position;
            BlockSerializer.Serialize(destination, header);
            if (ShowBlockWrite) Log
                   .Create(LogSeverity.Verbose)
                  .WithHeader($"M4245-20: <~~~~ " + ((destination is ProtectedFileStream) ? "$" : "@") + cp.ToString("X8") + ", " + header.CP.ToString("X8") + " [" + header?.ToString() + "]")
                  .WithFormattedData(header)
                  .Submit();
        }
        private void ConsolidateReloadFiles()
        {
            IEnumerable<BlockHeader> headers;
            Consolidating consolidation = State as Consolidating;
            Check(consolidation != null);

            // Every file map is cleared first, so the reload below fills them with the new
            // positions.
            foreach (var file in _filesbyindex.Values) file.Clear();
            if (consolidation.Previous is Ready)
            {
                // Read eagerly into a list, like in ConsolidateWork, so the iterator and the seeks
                // do not interfere.
                headers = ValidateHeaders().ToList(); // eager re-load...
                foreach (var data in headers.OfType<DataBlock>())
                    if (_filesbyindex.ContainsKey(data.FileIndex))
                        LoadData(data);
                    else Warning(true, $"W4281-10: unexpected file index, ignored.");
            }
            else Check(0 == _filesbyindex.Count);
        }
        private void ConsolidateInstallReplacement(string filename)
        {
            // close the physical file...
            var oldl = _physicalfile.Length;
            // The raw file is closed so that it can be renamed.
            _physicalfile.Close();

            var movedname = DateTimeEncoding.EncodeBase36(UniqueTimeSource.GetUniqueTime());
            // ChangeExtension replaces the old extension, so "c.db" becomes "c.<time>.bak", with
            // the base-36 unique time keeping backups distinct.
            movedname = Path.ChangeExtension(PhysicalPath, movedname + ".bak");
            Trace(ShowConsolidate, "M4244-08: container " + ContainerKey + " backup to " + movedname.Quote() + " ...");
            File.Move(PhysicalPath, movedname);
            
            Trace(ShowConsolidate, "M4244-08: container " + ContainerKey + " move in " + filename + " ...");
            // The old file is moved aside first, so the new one can take its exact path.
            File.Move(filename, PhysicalPath);
            // Reopened through the same checks, so later reads see the consolidated file.
            _physicalfile = ValidatePhysicalFileStream();
            var newl = _physicalfile.Length;
            Log.CreateInformation().WithHeader($"M4245-03: container " + ContainerKey + $" consolidated ({oldl} => {newl}).").Submit();
        }
        private string ValidateConsolidationTemporaryFile()
        {
            // The temporary file sits beside the container with its extension changed to ".cda".
            var temporary = Path.ChangeExtension(PhysicalPath, ".cda");
            Trace(Verbose, "W4243-19: container " + ContainerKey + $" consolidate into {temporary} ...");
            if (File.Exists(temporary))
            {
                Trace(Verbose, "M4244-01: container " + ContainerKey + " found existing temporary file, deleting ...");
                File.Delete(temporary);
            }
            return temporary;
        }
        private void ConsolidateFile(Stream destination, ConsolidationEntry entry)
        {
            DataBlock block = null;
            long blockfill = 0;
            // The range spans from the first segment's LBA to the last segment's limit, the -1
            // index reaching the last one.
            var firstlba = entry.Map.GetSegment(0).LBA; var lastlba = entry.Map.GetSegment(-1).LBALimit;

            Trace(ShowConsolidate, $"M4243-18: consolidate file {entry.Header.FileIndex} ({entry.Header.FileName}) {firstlba:X8}..{lastlba:X8} {entry.Header.FileName}", entry.Map.ToDebugString());
            // Regions come in ascending order; a null after the last instruction acts as the
            // terminator that finishes the final block.
            var instructions = entry.Map.Read(firstlba, lastlba - firstlba).GetEnumerator(); // for all readable regions ascending, then a terminator
            ReadInstruction<DataBlock> instruction;
            do
            {
                instruction = instructions.MoveNext() ? instructions.Current : null;
                if (ShowConsolidate)
                    if (null != instruction)
                        Trace(ShowConsolidate, $"M4244-03: read {instruction.FileOffset:X8} {instruction.ContentOffset:X8} {instruction.Length:X6} {instruction.Content}");
                    else Trace(ShowConsolidate, $"M4244-04: terminator");

                // A block ends at a gap or at the terminator; for example, instructions at 0x0
                // length 0x200, 0x200 length 0x100 and 0x400 length 0x80 produce a block at LBA 0
                // of length 0x300 and one at 0x400 of length 0x80.
                if (block != null)
                    if (null == instruction || block.LBA + blockfill != instruction.FileOffset)
                    { // then finalize this block...
                        Check(0 < block.CP, "E4245-16: non-zero block position expected.");
                        block.Length = (int)blockfill;
                        // Rewriting in place at CP requires the header to serialize to the same
                        // size for any Length, or it would overwrite the copied payload.
                        destination.Position = block.CP;
                        Trace(ShowConsolidate, $"M4244-17: rewrite @{block.CP:X8} {block} ...");
                        ConsolidateWriteBlock(destination, block);
                        // The stream returns to the end, so the next block or payload is appended
                        // after this one.
                        destination.Seek(0, SeekOrigin.End);
                        block = null; blockfill = 0;
                    }
                if (null != instruction)
                {
                    if (null == block)
                    {
                        // A header with Length 0 is written first to reserve its place, and the
                        // real length is written once the run ends.
                        block = new DataBlock();
                        block.FileIndex = entry.Header.FileIndex;
                        block.LBA = instruction.FileOffset;
                        block.Length = 0;
                        // CP is a position in the destination stream, which may be the protected
                        // stream.
                        block.CP = destination.Position;
                        ConsolidateWriteBlock(destination, block);
                        blockfill = 0;
                    }
                    var s = instruction.Content;
                    if (null != s)
                    {
                        // Same offset rule as ReadIO: payload start plus the distance from the
                        // source block's LBA.
                        UnderlayStream.Position = s.CP + s.HeaderLength + (instruction.FileOffset - s.LBA);
                        Check(UnderlayStream.Position + instruction.Length <= UnderlayStream.Length, $"E4293-11: stream length insufficient ({UnderlayStream.Position + instruction.Length:X6}..{UnderlayStream.Length:X6}).");
                        Check(UnderlayStream.CopySection(destination, instruction.Length));
                    }
                    else
                    {
                        // A region with no stored content is written as zeros, so the new block
                        // covers the whole run.
                        BlockDeviceFOP.ZeroSection(destination, (int)instruction.Length);
                    }
                    blockfill += instruction.Length;
                }
            } while (null != instruction);
        }

        //--- protection

        private void ProtectionWork(ProtectionEvent e)
        {
            // Protection that changes existing data can only take effect through a rewrite.
            // Without consolidation the first key is refused before it is applied.
            if (false == IsProtected && false == IsConsolidationEnabled) throw new InvalidOperationException("E4245-07: container protection requires consolidation, which is disabled.");
            // The result is checked only after the key is accepted, so a refused key never queues
            // a rewrite.
            bool redo = ProtectionApply(e);
            // ProtectionApply returns true when the data must be rewritten, and consolidation is
            // then queued.
            if (redo) QueueEvent(new ConsolidateBeginEvent());
        }
        private bool ProtectionApply(ProtectionEvent e)
        {
            string action = e.P.Action;
            bool result = false;
            // Only "add" or a null action is accepted, and the match is case-sensitive; any other
            // action throws, which the waiting caller receives.
            switch (action)
            {
                default: throw new ArgumentException($"E4245-05: container protection action {action.Quote()} was not supported.");
                case "add":
                case null:
                    result |= Protection.Add(e.P);
                    break;
            }
            return result;
        }

        //--- accessors ---------------

        private IEnumerable<BlockDeviceFile> GetFiles()
        {
            // Returns the live collection of open files, so its contents change as files are
            // opened or closed.
            return _filesbyindex.Values;
        }

        //--- statics

        private static int _idseed = 0;
    }
}
