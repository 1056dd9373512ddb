/*
 * Implements a seekable Stream over a segment map. Read, write, seek and length calls are each
 * turned into an event, which is queued and handled by a registered processor, and the caller
 * blocks on or awaits that event's completion. Reads go through a repository reader over the map.
 * The map covers either the original locator's content or bytes written since. Writes are appended
 * to an in-memory buffer and mapped into the segment map at the current position. Most
 * collaborators are created lazily on first use. A write or length change marks the stream
 * modified and drops the original locator, so the next Locator access builds a fresh locator from
 * the current map through LocatorFactory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using DORLERIA.Diagnostics;
using DORLERIA.Repositories;
using DORLERIA.Streams.Caching;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.IO.Contexts;
using DORLERIA.Streams.Protection;
using DORLERIA.Streams.Segments;

using Common;
using Common.Segmentation;
using Common.Stateful;

using SEEK = System.IO.SeekOrigin;

namespace DORLERIA.Streams
{
    public class DORLERIAStream : StatefulStream
    {
        #region -- Fields/Properties --

        #region -- Private --

        /// <summary>
        /// Current stream offset, changed only by completed reads, by writes and by seeks. It is
        /// never clamped to Length.
        /// </summary>
        private long _position = default;
        /// <summary>
        /// Only read by TraceBS, which prints "(none)" while it is negative. It starts at -1.
        /// </summary>
        private long _bp;
        /// <summary>
        /// Append-only store for written bytes. StaticSegment entries in the segment map point into
        /// it by offset, and ProcessWrite always writes at its end, so bytes already stored are not
        /// overwritten.
        /// </summary>
        private readonly Lazy<MemoryStream> _wb;

        /// <summary>
        /// Not readonly because InvalidateStreamLocator and ReportStreamLocator swap in a new Lazy,
        /// discarding any cached locator.
        /// </summary>
        private Lazy<IStreamLocator> _locator;
        private readonly Lazy<IRepositoryWriter> _writer;
        private readonly Lazy<IRepositoryReader> _reader;
        private readonly Lazy<IRepositoryLocator> _repository;
        private readonly Lazy<StreamSegmentMap> _segmentmap;
        private readonly Lazy<IRepositoryBindingSource> _bs;

        /// <summary>
        /// The read whose repository task is still running. At most one is allowed, and
        /// ProcessReadCompleted clears it.
        /// </summary>
        private ReadEvent _activeread;

        private bool _wasmodified;

        #endregion

        #region -- Protected --

        /// <summary>
        /// Repository bindings passed in by the caller. When a read context is built they are
        /// applied after those of the original locator.
        /// </summary>
        private IRepositoryBindingSource BindingSourceGiven { get; }

        protected IRepositoryBindingSource BindingSourceLocator => _bs.Value;

        #endregion

        #region -- Public --

        public override bool CanRead => true;
        public override bool CanSeek => true;
        /// <summary>
        /// Set from the constructors' forreadonly flag. ProcessWrite and ProcessSetLength reject
        /// changes when it is false.
        /// </summary>
        public override bool CanWrite { get; }
        /// <summary>
        /// Taken from the segment map's limit, so writes past the end and SetLength change it.
        /// </summary>
        public override long Length => SegmentMap.Limit;
        public override long Position
        {
            get => _position;
            // Goes through the event queue like any seek, so setting it blocks until ProcessSeek
            // has run.
            set => Seek(value, SEEK.Begin);
        }

        public IRepositoryLocator Repository => _repository.Value;

        public IStreamLocator Locator => _locator.Value;

        #endregion

        #region Protected

        protected static IRepositoryManager Manager => RepositoryManager.Instance;

        protected IStreamLocator OriginalLocator { get; }

        /// <summary>
        /// Each read of this property calls the writer again with the current Locator; nothing is
        /// cached here.
        /// </summary>
        public IStreamLocator PersistedLocator => Writer.Write(Locator);

        private IRepositoryReader Reader => _reader.Value;

        private StreamSegmentMap SegmentMap => _segmentmap.Value;

        /// <summary>
        /// Stores and logs only on an actual change, so repeated writes produce a single trace
        /// entry.
        /// </summary>
        private void SetWasModified(bool argument)
        {
            if (_wasmodified == argument) return;

            Trace(ShowModified, argument ? LogSeverity.Warning : LogSeverity.Information, $"M4951-12: state [{State}] modified = {argument}");
            _wasmodified = argument;
        }

        /// <summary>
        /// True while the stream still holds exactly the content of the locator it was opened with.
        /// Once a modification clears it, nothing here sets it back to true.
        /// </summary>
        private bool UseOriginalLocator { get; set; }

        public bool WasModified { get => _wasmodified; protected set => SetWasModified(value); }

        private MemoryStream WB => _wb.Value;

        private IRepositoryWriter Writer => _writer.Value;

        protected int ID { get; }

        #endregion

        #endregion

        #region -- Constructors/Disposer --

        /// <summary>
        /// With no locator the stream starts empty and counts as modified, so its locator will be
        /// built from the segment map. With a locator it counts as unmodified and reuses that
        /// locator until the first write. Repository, map, reader, writer, bindings and write
        /// buffer are all Lazy and are created on first use.
        /// </summary>
        public DORLERIAStream(IStreamLocator locator, bool forreadonly = false, IRepositoryBindingSource bindingsource = null)
        {
            ID = ObjectIDFactory.Allocate();

            OriginalLocator = locator;
            WasModified = OriginalLocator == null;

            UseOriginalLocator = OriginalLocator != null;
            CanWrite = !forreadonly;
            BindingSourceGiven = bindingsource;

            _repository = new Lazy<IRepositoryLocator>(ValidateRepository);
            _segmentmap = new Lazy<StreamSegmentMap>(ValidateSegmentMap);

            _writer = new Lazy<IRepositoryWriter>(() => Manager.GetWriter(null));
            _reader = new Lazy<IRepositoryReader>(() => Manager.GetReader());
            _bs = new Lazy<IRepositoryBindingSource>(ValidateLocatorBindings);
            _wb = new Lazy<MemoryStream>(ValidateWriteBuffer);
            _bp = -1;

            // Creates the first Lazy locator. With forwrite false, WasModified keeps the value set
            // above.
            InvalidateStreamLocator();

            // Each Stream operation below is queued as one of these events and dispatched to its
            // handler.
            AddHandler<SeekEvent>(ProcessSeek);
            AddHandler<ReadEvent>(ProcessRead);
            AddHandler<ReadCompleteEvent>(ProcessReadCompleted);
            AddHandler<SetLengthEvent>(ProcessSetLength);
            AddHandler<WriteEvent>(ProcessWrite);
            AddHandler<DisposeEvent>(ProcessDispose);
        }

        public DORLERIAStream() : this((IStreamLocator)null) { }

        /// <summary>
        /// Chains to the null-locator constructor, so the stream counts as modified and its map
        /// starts empty. Reading SegmentMap here creates that empty map before the given one is
        /// copied in.
        /// </summary>
        public DORLERIAStream(StreamSegmentMap map, bool forreadonly = false, IRepositoryBindingSource bindingsource = null) : this((IStreamLocator)null, forreadonly, bindingsource)
        {
            CanWrite = !forreadonly;
            SegmentMap.Copy(map);
        }

        #endregion

        #region -- Class -> Types --

        /// <summary>
        /// Queued from the read task's continuation, so that the byte count and the position update
        /// are applied by ProcessReadCompleted during event handling. Bytes is 0 when Error is set.
        /// </summary>
        private class ReadCompleteEvent : EventBase
        {
            public ReadEvent Previous { get; }

            public Exception Error { get; }

            public int Bytes { get; }

            public ReadCompleteEvent(ReadEvent previous, Exception error, int bytes)
            {
                Previous = previous;
                Error = error;
                Bytes = bytes;
            }

            public override string ToString() => $"{base.ToString()}({Bytes})";
        }

        /// <summary>
        /// Carries the requested length to ProcessSetLength. It is waitable so that SetLength can
        /// block until the event is handled.
        /// </summary>
        private class SetLengthEvent : WaitableEventBase
        {
            public long Argument { get; }

            public SetLengthEvent(long argument) : base()
            {
                Argument = argument;
            }
        }

        #endregion

        #region -- Instance -> Notifications --

        protected virtual bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(DORLERIAStreamWarningsTraceFlag));

        protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(DORLERIAStreamEventsTraceFlag));

        protected override bool ShowState => ClassTrace.IsTraceEnabled(typeof(DORLERIAStreamStateTraceFlag));

        protected virtual bool ShowIO => ClassTrace.IsTraceEnabled(typeof(DORLERIAStreamIOTraceFlag));

        protected virtual bool ShowLocator => ClassTrace.IsTraceEnabled(typeof(DORLERIAStreamLocatorTraceFlag));

        /// <summary>
        /// Call and modified traces stay off unless a subclass overrides these.
        /// </summary>
        protected virtual bool ShowCalls => false;

        protected virtual bool ShowModified => false;

        #endregion

        #region -- Overrides -> Object --

        public override string ToString() => $"{GetType().Name}({ID})";

        #endregion

        #region -- Instance -> Diagnostics --

        /// <summary>
        /// Marked Conditional, so in non-DEBUG builds the calls and their argument expressions,
        /// including interpolated messages, are dropped entirely.
        /// </summary>
        [Conditional("DEBUG")] protected void Trace(bool condition, string message, params object[] data)
        {
            if (!condition) return;

            Trace(condition, LogSeverity.Debug, message, data);
        }
        [Conditional("DEBUG")] protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (!condition) return;

            Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }
        [Conditional("DEBUG")] protected void Warning(bool condition, string message, params object[] data)
        {
            if (!condition) return;

            Log.CreateWarning().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }
        /// <summary>
        /// Logs position, _bp and the write buffer length in hex. Reading WB here allocates the
        /// buffer if it did not exist yet.
        /// </summary>
        [Conditional("DEBUG")] protected void TraceBS(string prefix) => Trace(ShowIO, $"M4253-01: {prefix.PadRight(20)} {Position.ToString("X8")} {(_bp < 0 ? "(none)".PadRight(8) : _bp.ToString("X8"))} {(WB.CanSeek ? WB.Length.ToString("X8") : "(none)".PadRight(8))}");
        [Conditional("DEBUG")] protected void TraceCall(string message) => Trace(ShowCalls, message);
        /// <summary>
        /// Unlike the trace helpers, this runs in every build. It throws ApplicationException with
        /// the given message or a default one.
        /// </summary>
        protected void Check(bool condition, string message = null)
        {
            if (condition) return;

            throw new ApplicationException(message ?? "M4253-02: DORLERIA stream CHECK failed.");
        }
        public string ToDebugString() => SegmentMap.ToDebugString();

        #endregion

        #region -- Instance -> State Management --

        /// <summary>
        /// Takes a buffer from the shared cache manager; Dispose releases it.
        /// </summary>
        private MemoryStream ValidateWriteBuffer()
        {
            return CacheStreamManager.Instance.Allocate();
        }
        private IRepositoryLocator ValidateRepository()
        {
            return OriginalLocator?.Repository;
        }
        /// <summary>
        /// Returns null when there is no original locator or it lists no repositories.
        /// </summary>
        private IRepositoryBindingSource ValidateLocatorBindings()
        {
            IRepositoryBindingSource bs = null;

            IEnumerable<IRepositoryLocator> list = OriginalLocator?.Repositories;
            if (list != null) bs = new RepositoryLocatorList(list);

            return bs;
        }
        /// <summary>
        /// Seeds the map from the original locator: content of length N becomes one LocatorSegment
        /// covering 0..N. A missing locator or a zero length leaves the map empty.
        /// </summary>
        private StreamSegmentMap ValidateSegmentMap()
        {
            var map = new StreamSegmentMap();

            if (OriginalLocator is IStreamLocator locator && 0 < locator.ContentLength)
            {
                Trace(ShowLocator, $"M4262-32: locator [{locator}] {locator.ContentLength} bytes assigned:", locator.ToDebugString());
                map.Write(0, locator.ContentLength, 0, new LocatorSegment(locator), 0);
            }

            return map;
        }
        /// <summary>
        /// Initial moves to Reading. Reading and Writing are kept as they are, so reading after a
        /// write stays in Writing. Any other state, such as Final after disposal, throws.
        /// </summary>
        private void EnsureReading()
        {
            if (State is Initial)
            {
                SetState(new Reading());
                return;
            }
            if ((State is Reading) || (State is Writing)) return;

            throw new InvalidOperationException($"E4262-27: DORLERIA stream cannot read in state [{State}].");
        }
        /// <summary>
        /// Writing is entered from Initial or Reading and then kept. Any other state throws.
        /// </summary>
        private void EnsureWriting()
        {
            if ((State is Initial) || (State is Reading))
            {
                SetState(new Writing());
                return;
            }
            if (State is Writing) return;

            throw new InvalidOperationException($"E4262-28: DORLERIA stream cannot write in state [{State}].");
        }

        #endregion

        #region -- Instance -> Processors --

        /// <summary>
        /// Clamps the request to the end of the stream, then starts an asynchronous repository read
        /// and returns without completing the event; completion arrives later through
        /// ReadCompleteEvent. Example: with length 100, position 90 and count 20, count becomes 10.
        /// At position 120 count becomes -20, so the result is 0 bytes and the event completes at
        /// once.
        /// </summary>
        private void ProcessRead(ReadEvent e)
        {
            Exception error = null;
            long length = Length;
            int count = e.Count;
            bool forasync = false;

            try
            {
                EnsureReading();

                // Position is advanced only when the pending read completes, so a second read
                // started now would begin at the same offset.
                if (_activeread != null) throw new InvalidOperationException($"E4291-27: another read operation is currently pending.");

                if (length < _position + count) count = (int)(length - _position);

                TraceBS($"Read({count})");

                if (!(0 < count)) e.Result = default;
                else
                {
                    using (RepositoryReadContext rc = CreateRepositoryContext())
                    {
                        Reader.ReadAsync(SegmentMap, _position, e.Buffer, e.Offset, count).ContinueWith((t) =>
                        {
                            // The pruned error is logged with the context's repositories, while
                            // the full task exception is passed on. In that case the byte count is
                            // 0.
                            if (t.Exception is Exception p0)
                            {
                                p0 = p0.PruneToSignificant();
                                Warning(ShowWarnings, $"M5156-05: DORLERIA stream reading error [{p0.GetType().Name}]:", rc.Repositories.ToDebugString(), p0);
                            }

                            QueueEvent(new ReadCompleteEvent(e, t.Exception, t.Exception == null ? t.Result.Bytes : 0));
                        });
                    }

                    // Set after the task has started. forasync stops the finally block from
                    // completing the event now.
                    _activeread = e;
                    forasync = true;
                }
            }
            catch (Exception p1)
            {
                error = p1;
            }
            finally
            {
                // Outcomes decided here (nothing to read, or an exception) complete at this point.
                // The asynchronous path completes in ProcessReadCompleted.
                if (!forasync) DeferCompletion(e, error);
            }
        }
        /// <summary>
        /// Sets the byte count on the event and advances position only when this completion belongs
        /// to the pending read; a mismatch only logs a warning. In both cases the original read
        /// event is completed with any error.
        /// </summary>
        private void ProcessReadCompleted(ReadCompleteEvent e)
        {
            if (e.Previous == _activeread)
            {
                _activeread = null;
                e.Previous.Result = e.Bytes;
                _position += e.Bytes;
            }
            else Warning(true, "W4293-01: NO activeread!");

            DeferCompletion(e.Previous, e.Error);
        }
        /// <summary>
        /// Appends the bytes to the end of WB and maps that new range into the segment map at the
        /// current position. Example: with WB length 40, position 10 and count 5, the bytes go to
        /// WB offsets 40..44 and stream range 10..14 is mapped to WB offset 40. Position then
        /// becomes 15.
        /// </summary>
        private void ProcessWrite(WriteEvent e)
        {
            Exception error = null;
            int count = e.Count;

            try
            {
                EnsureWriting();

                Check(CanWrite, "E4253-06: stream is read-only.");

                // A zero or negative count leaves the buffer, map, position and modified flag
                // untouched.
                if (0 < count)
                {
                    long offset = WB.Position = WB.Length;

                    WB.Write(e.Buffer, e.Offset, count);

                    var segment = new StaticSegment(WB, offset, count, SegmentFormat.Raw);

                    SegmentMap.Write(_position, count, 0, segment, 0);

                    _position += count;

                    // Marks the stream modified and drops the cached locator, so the next Locator
                    // read reflects this write.
                    InvalidateStreamLocator(forwrite: true);
                }

                TraceBS($"Write({e.Count})");
            }
            catch (Exception p1)
            {
                error = p1;
            }
            finally
            {
                // Completed directly, unlike read, seek and length events, which go through
                // DeferCompletion.
                e.Complete(error);
            }
        }
        /// <summary>
        /// Passes the requested length to the segment map's Truncate starting at 0 and marks the
        /// stream modified. Position is left unchanged, even if it now lies beyond the new length.
        /// </summary>
        private void ProcessSetLength(SetLengthEvent e)
        {
            Exception error = null;

            try
            {
                EnsureWriting();

                Check(CanWrite, "E4253-06: stream is read-only.");

                SegmentMap.Truncate(0, e.Argument);

                InvalidateStreamLocator(forwrite: true);
            }
            catch (Exception p1)
            {
                error = p1;
            }

            DeferCompletion(e, error);
        }
        /// <summary>
        /// Resolves the target against Begin, End (Length) or Current, and also moves an Initial
        /// stream to Reading. Negative results are clamped to 0, but the position may lie past
        /// Length. Example: with Length 50, Seek(-80, End) gives 0. From position 40, Seek(30,
        /// Current) gives 70, and a read there returns 0 bytes.
        /// </summary>
        private void ProcessSeek(SeekEvent e)
        {
            long newpostion;
            long offset = e.Position;
            Exception error = null;

            try
            {
                EnsureReading();

                switch (e.Origin)
                {
                    case SEEK.Begin: newpostion = offset; break;
                    case SEEK.End: newpostion = Length + offset; break;
                    case SEEK.Current: newpostion = _position + offset; break;
                    default: throw new ArgumentException($"E4256-11: seek origin unsupported.");
                }

                newpostion = Math.Max(newpostion, 0);

                SetPosition(newpostion);

                e.Result = _position;
            }
            catch (Exception p1)
            {
                error = p1;
            }

            DeferCompletion(e, error);
        }
        /// <summary>
        /// Moves to Final; after that EnsureReading and EnsureWriting throw.
        /// </summary>
        private void ProcessDispose(DisposeEvent e) => SetState(new Final());

        #endregion

        #region -- Overrides -> Stream --

        /// <summary>
        /// Written data stays in WB and the segment map, and persisting goes through
        /// PersistedLocator, so nothing is done here.
        /// </summary>
        public override void Flush()
        {
        }
        /// <summary>
        /// Throws if called while events are being processed. Otherwise it queues a read and blocks
        /// on WaitAndValidate for the byte count.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            Check(!IsProcessing);
            TraceCall($"@Read({count}) ...");
            return QueueEvent(new ReadEvent(buffer, offset, count, forsync: true)).WaitAndValidate().Result;
        }
        /// <summary>
        /// The queued ReadEvent itself serves as the IAsyncResult. The callback, if given, receives
        /// it on completion; state is not used.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            TraceCall($"@BeginRead({count}) ...");

            ReadEvent e = new ReadEvent(buffer, offset, count, forsync: true);
            if (callback != null) e.OnComplete += (sender, args) => { callback(e); };

            e = QueueEvent(e);
            return e;
        }
        /// <summary>
        /// Accepts only a ReadEvent, such as the one BeginRead returns, and waits for its byte
        /// count.
        /// </summary>
        public override int EndRead(IAsyncResult ar)
        {
            int result;

            if (ar is ReadEvent r) result = r.WaitAndValidate().Result;
            else throw new ArgumentException($"E4291-30: async result argument [{ar}] was not accepted.");

            TraceCall($"@EndRead({result})");

            return result;
        }
        /// <summary>
        /// Bridges to BeginRead and EndRead through Task.Factory.FromAsync.
        /// </summary>
        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            TraceCall($"@ReadAsync({count}) ...");

            return Task.Factory.FromAsync<byte[], int, int, int>(this.BeginRead, this.EndRead, buffer, offset, count, null);
        }
        /// <summary>
        /// Rejects calls during event processing or after disposal, then blocks until ProcessSeek
        /// returns the new position.
        /// </summary>
        public override long Seek(long offset, SEEK origin)
        {
            Check(!IsProcessing);
            Check(!(State is Final));
            return QueueEvent(new SeekEvent(origin, offset)).WaitAndValidate().Result;
        }
        public override void SetLength(long value)
        {
            QueueEvent(new SetLengthEvent(value)).WaitAndValidate();
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            Check(!IsProcessing);
            QueueEvent(new WriteEvent(buffer, offset, count, forsync: true)).WaitAndValidate();
        }
        /// <summary>
        /// As with BeginRead, the WriteEvent is the IAsyncResult and is passed to the callback on
        /// completion.
        /// </summary>
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            WriteEvent e = new WriteEvent(buffer, offset, count, forsync: true);
            if (callback != null) e.OnComplete += (sender, args) => { callback(e); };

            e = QueueEvent(e);
            return e;
        }
        public override void EndWrite(IAsyncResult ar)
        {
            if (ar is WriteEvent w) w.WaitAndValidate();
            else throw new ArgumentException($"E4291-18: async result argument [{ar}] was not accepted.");
        }
        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return Task.Factory.FromAsync<byte[], int, int>(this.BeginWrite, this.EndWrite, buffer, offset, count, null);
        }

        #endregion

        #region -- Overrides -> Object --

        /// <summary>
        /// Releases the write buffer only if the Lazy has created it, then hands off to the base
        /// dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            TraceBS("Dispose");

            if (_wb.IsValueCreated) _wb.Value.Dispose();

            base.Dispose(disposing);
        }

        #endregion

        #region -- Instance -> Private Stuff --

        /// <summary>
        /// Replaces the cached locator with a new Lazy one. With forwrite true the stream is marked
        /// modified, and once modified the original locator is abandoned for good.
        /// </summary>
        private void InvalidateStreamLocator(bool forwrite = false)
        {
            _locator = new Lazy<IStreamLocator>(ValidateStreamLocator);

            WasModified |= forwrite;

            if (WasModified && UseOriginalLocator) UseOriginalLocator = false;
        }
        /// <summary>
        /// Installs a locator that has already been persisted and clears the modified flag. The
        /// original locator stays abandoned.
        /// </summary>
        protected void ReportStreamLocator(IStreamLocator persistedlocator)
        {
            _locator = new Lazy<IStreamLocator>(() => persistedlocator);
            WasModified = false;
        }
        /// <summary>
        /// Returns the original locator while the content is unchanged. Otherwise it builds one
        /// from the current segment map with LocatorFactory.Create, which freezes a copy of an
        /// unfrozen map.
        /// </summary>
        protected virtual IStreamLocator ValidateStreamLocator()
        {
            IStreamLocator locator;

            if (UseOriginalLocator) locator = OriginalLocator;
            else locator = new LocatorFactory().Create(SegmentMap);

            Trace(ShowModified || ShowLocator, $"M4262-10: locator [{locator}] validated ({(WasModified ? "modified" : "not modified")}):", SegmentMap.ToDebugString(), locator.ToDebugString());

            return locator;
        }
        /// <summary>
        /// Binds the original locator's repositories first and the caller-given source second;
        /// either may be null.
        /// </summary>
        protected virtual RepositoryReadContext CreateRepositoryContext()
        {
            var context = new RepositoryReadContext(ToString(), null);

            context = context.WithRepositoryBindings(BindingSourceLocator);
            context = context.WithRepositoryBindings(BindingSourceGiven);

            return context;
        }

        private void SetPosition(long value)
        {
            if (value == _position) return;

            _position = value;

            TraceBS($"SetPosition");
        }
        /// <summary>
        /// Completes the event on a thread-pool task rather than inside the current handler.
        /// </summary>
        private void DeferCompletion(WaitableEventBase e, Exception error)
        {
            Task.Factory.StartNew(() => e.Complete(error));
        }

        #endregion
    }
}
