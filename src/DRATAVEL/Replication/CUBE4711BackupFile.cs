/*
 * Keeps a backup file of replication frames, built as a state machine in which each public call
 * only queues an event and the matching handler does the work. Open moves Initial to Loading,
 * which reads the frame index and then reaches Idle. Write moves Idle to Writing. Records go into
 * an in-memory frame buffer, and when an effective trailer arrives the frame is appended to the
 * file. GetRecords reads records back from the file for a timestamp range while Idle. An error
 * moves to Failed and Close moves to Final, and both complete any pending open and write waiters
 * with an error.
 */
namespace DRATAVEL.Replication
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Threading.Tasks;
	using System.Linq;
	using System.Text;
	using Common;
	using Common.Stateful;
	using DRATAVEL.Converters;
	using DRATAVEL.Diagnostics;
	using DRATAVEL.Exceptions;
	using DRATAVEL.Replication.Data;
	using Common.Statistics;

	/// <summary>
	/// Backup CUBE4711 files via replication.
	/// </summary>
	public class CUBE4711BackupFile : StatefulObject, IStorageBackupFile
	{
		/// <summary>
		/// Holds Open events whose tasks finish only after loading ends, on entering Idle, Failed
		/// or Final.
		/// </summary>
		private readonly WaitableEventQueue<OpenEvent> _openwaiters;
		/// <summary>
		/// Holds Write events whose tasks finish on WriteCompleteEvent, Failed or Final.
		/// </summary>
		private readonly WaitableEventQueue<WriteEvent> _writewaiters;
		/// <summary>
		/// Index of the frames in the file, set when loading finishes and extended by each
		/// committed frame.
		/// </summary>
		private ReplicationFrameCollection _frames;
		/// <summary>
		/// Content records seen so far, looked up by content key; ByteArrayComparer replaces the
		/// default reference equality of arrays, so equal keys in different arrays match.
		/// </summary>
		private readonly Dictionary<byte[], ContentReplicationRecord> _contentrecords;
		/// <summary>
		/// Registered content bindings, keyed by the lowercased machine-name and URI key built in
		/// BindingRegister.
		/// </summary>
		private readonly Dictionary<string, ContentBindingRecord> _bindings;
		/// <summary>
		/// Header of the newest frame, taken from the last loaded frame or from the latest
		/// effective header written.
		/// </summary>
		private ReplicationHeader _header;
		/// <summary>
		/// Non-null from an effective frame header until WriteFrameCommit, so one frame can span
		/// several Write calls.
		/// </summary>
		private FrameState _fs;

		/// <summary>
		/// Stores serialization handler.
		/// </summary>
		protected static readonly global::Serialization.S4450.IS4450Serializer Serializer =
			new CUBE4711ReplicationSerializer();

		/// <summary>
		/// Backup-file file tag.
		/// </summary>
		public const string FileTag = "CuuB";

		/// <summary>
		/// Entered from Initial by Open; entering it runs LoadWork.
		/// </summary>
		private class Loading : StateBase
		{
			public Loading()
			{
			}
		}

		private class Idle : StateBase
		{
			public Idle()
			{
			}
		}

		/// <summary>
		/// Carries the WriteEvent so that OnEnterState can hand it to WriteWork.
		/// </summary>
		private class Writing : StateBase
		{
			public WriteEvent Trigger;

			public Writing(WriteEvent e)
			{
				Trigger = e;
			}
		}

		/// <summary>
		/// Keeps the error used to fail pending open and write tasks.
		/// </summary>
		private class Failed : StateBase
		{
			public Exception Error { get; }

			public Failed(Exception error)
			{
				this.Error = error;
			}
		}

		/// <summary>
		/// <para>
		/// Event object: asynchronous <c>Open</c> invocation mapping.
		/// </para>
		/// </summary>
		private class OpenEvent : WaitableEventTaskBase<int>
		{
			public string FileName { get; }

			public OpenEvent(string fileName)
				: base()
			{
				this.FileName = fileName;
			}
		}

		/// <summary>
		/// <para>
		/// Event object: asynchronous <c>Close</c> invocation mapping.
		/// </para>
		/// </summary>
		private class CloseEvent : WaitableEventTaskBase<int>
		{
			public CloseEvent()
				: base()
			{
			}
		}

		/// <summary>
		/// Carries the frames built by LoadWork to ProcessLoaded, which installs them and moves to
		/// Idle.
		/// </summary>
		private class LoadedEvent : EventBase
		{
			public ReplicationFrameCollection Frames { get; }

			public LoadedEvent(ReplicationFrameCollection frames)
				: base()
			{
				this.Frames = frames;
			}
		}

		/// <summary>
		/// <para>
		/// Event object: asynchronous <c>WriteAsync</c> invocation mapping.
		/// </para>
		/// </summary>
		private class WriteEvent : WaitableEventTaskBase<int>
		{
			/// <summary>
			/// <para>
			/// Replication-records target sink.
			/// </para>
			/// </summary>
			public ReplicationReadResult ReadResult;

			/// <summary>
			/// Initialize.
			/// </summary>
			/// <param name="records">
			/// <para><paramref name="records" /> can be empty if only sink persistence is intended, for example to push replication timestamp.</para>
			/// </param>
			public WriteEvent(ReplicationReadResult records)
				: base()
			{
				this.ReadResult = records;
			}
		}

		/// <summary>
		/// Queued by WriteWork on success so that ProcessWriteComplete can finish the waiters and
		/// return to Idle.
		/// </summary>
		private class WriteCompleteEvent : EventBase
		{
			public WriteEvent Trigger { get; }

			public WriteCompleteEvent(WriteEvent trigger)
				: base()
			{
				this.Trigger = trigger;
			}
		}

		/// <summary>
		/// Read event.
		/// </summary>
		private class ReadEvent : WaitableEventTaskBase<ReplicationReadParameters, ReplicationWriteParameters>
		{
			/// <summary>
			/// Initialize.
			/// </summary>
			public ReadEvent(ReplicationReadParameters p)
				: base(p)
			{
			}
		}

		/// <summary>
		/// Queued by LoadWork or WriteWork on failure; ProcessError turns it into the Failed state.
		/// </summary>
		private class ErrorEvent : EventBase
		{
			public Exception Error { get; }

			public ErrorEvent(Exception error)
				: base()
			{
				this.Error = error;
			}
		}

		/// <summary>
		/// Locates one frame in the backup file by the file offsets between which its records lie.
		/// </summary>
		private abstract class ReplicationFrame : IReplicationFrame
		{
			public abstract string Origin { get; }

			public ReplicationHeader Header { get; protected set; }
			public DateTime AfterRTS { get { return this.Header.AfterRTS; } }
			public DateTime LastRTS { get { return this.Header.LastRTS; } }
			public ReplicationTrailer Trailer { get; set; }
			public object[] HeaderRecords { get; protected set; }

			/// <summary>
			/// Offset of the frame's ReplicationHeader record; PositionLimit is the offset just
			/// past its content, so the next frame starts there.
			/// </summary>
			public long PositionStart;
			public long PositionLimit;
		}

		/// <summary>
		/// Frame found while scanning an existing file, with offsets taken from that scan.
		/// </summary>
		private class ReplicationFrameFromFile : ReplicationFrame
		{
			public override string Origin { get { return "FILE"; } }

			public ReplicationFrameFromFile(
				ReplicationHeader header,
				long position,
				long limit,
				List<object> headerecords)
			{
				this.Header = header;
				this.HeaderRecords = headerecords?.ToArray();
				this.PositionStart = position;
				this.PositionLimit = limit;
			}
		}

		/// <summary>
		/// Frame appended by WriteFrameCommit in this session, which fills in its offsets after
		/// writing.
		/// </summary>
		private class ReplicationFrameFromCatalog : ReplicationFrame
		{
			public override string Origin { get { return "DB"; } }

			public ReplicationFrameFromCatalog(
				ReplicationHeader header)
			{
				this.Header = header;
			}
		}

		/// <summary>
		/// Frames sorted by normalized AfterRTS, which must form an unbroken chain of timestamps.
		/// </summary>
		private class ReplicationFrameCollection
		{
			private readonly SortedList<DateTime, ReplicationFrame> _map;

			public int Count { get { return _map.Count; } }
			public IEnumerable<ReplicationFrame> Frames { get { return _map.Values; } }
			public BackupFileHeader Header { get; private set; }
			public ReplicationFrame LastFrame { get { return _map.Values.LastOrDefault(); } }
			public DateTime LastRTS { get; private set; }

			public ReplicationFrameCollection()
			{
				_map = new SortedList<DateTime, ReplicationFrame>();
			}

			public void SetHeader(BackupFileHeader header)
			{
				this.Header = header;
			}

			public void AddFrame(ReplicationFrame frame)
			{
				// The sort key is the normalized start timestamp, while the chain check compares
				// it with the previous frame's LastRTS.
				var rts = DateTimeConverter.NormalizeTimestamp(frame.Header.AfterRTS);
				Check(default != frame.LastRTS, "E5134-22: RTS missing.");
				// LastRTS starts as default, so the first frame must have a default AfterRTS;
				// after a frame ending at T1, the next one must start at T1.
				Check(this.LastRTS == rts, "E5134-23: RTS sequence.");
				// The indexer overwrites a frame that has the same key instead of throwing.
				_map[rts] = frame;
				this.LastRTS = frame.LastRTS;
			}

			/// <summary>
			/// Enumerate frames starting at or after <paramref name="after"/> and before <paramref name="before"/>.
			/// </summary>
			/// <param name="after"></param>
			/// <param name="before"></param>
			public IEnumerable<ReplicationFrame> GetFrames(DateTime after, DateTime before)
			{
				// A default upper bound means no upper bound. With default for both bounds, after
				// is DateTime.MinValue, so every frame is returned.
				if (default == before)
					before = DateTime.MaxValue;
				foreach (var pair in _map)
				{
					if (after <= pair.Key && pair.Key < before)
						yield return pair.Value;
				}
			}

			public void Clear()
			{
				_map.Clear();
			}
		}

		/// <summary>
		/// State of the frame being written: the buffered record bytes, the header records written
		/// ahead of them, and the trailer that closes the frame.
		/// </summary>
		private sealed class FrameState : IDisposable
		{
			public Stream Buffer { get { return _framebuffer.Value; } }
			public IEnumerable<ReplicationRecord> HeaderRecords { get { return _headerecords; } }
			public bool WasLocalBindingInquired { get; set; }

			private readonly Lazy<MemoryStream> _framebuffer;
			private readonly List<ReplicationRecord> _headerecords;
			private ReplicationTrailer _frametrailer;
			private ReplicationHeader _frameheader;

			public FrameState(ReplicationHeader header)
			{
				_frameheader = header;
				// The buffer is created on first access, so a frame that gets no records never
				// allocates one.
				_framebuffer = new Lazy<MemoryStream>(() => new MemoryStream());
				// Marks the header as first when its normalized AfterRTS is default, meaning no
				// earlier frame precedes it.
				_frameheader.IsFirstHeader = default == DateTimeConverter.NormalizeTimestamp(_frameheader.AfterRTS);
				// The frame header is always the first header record, so NumberOfHeaderRecords
				// counts itself plus any extras.
				_headerecords = new List<ReplicationRecord>()
				{
					_frameheader,
				};
			}

			public void Dispose()
			{
				if (_framebuffer.IsValueCreated)
				{
					_framebuffer.Value.Dispose();
				}
			}

			private bool IsEmptyBuffer()
			{
				return _framebuffer.IsValueCreated
					? _framebuffer.Value.Length == 0
					: true;
			}

			/// <summary>
			/// Empty or null input leaves the list unchanged.
			/// </summary>
			public void AddHeaderRecords(IEnumerable<ReplicationRecord> records)
			{
				if ((records?.Any() ?? false))
					_headerecords.AddRange(records);
			}

			/// <summary>
			/// Accepts only one effective trailer per frame. Returns false when nothing was
			/// buffered, so the caller skips writing the trailer.
			/// </summary>
			public bool SetTrailer(ReplicationTrailer trailer)
			{
				Check(null == _frametrailer, "E5134-08: bad sequence.");
				Check(trailer.IsEffective, "E5134-13: bad trailer argument.");
				_frametrailer = trailer;

				bool RET;
				if (this.IsEmptyBuffer())
				{
					// replicator quanta not committed
					RET = false;
				}
				else
				{
					RET = true;
				}
				return RET;
			}

			/// <summary>
			/// Needs a trailer already set. Returns null for an empty buffer, in which case no
			/// frame is written to the file.
			/// </summary>
			public ReplicationHeader PrepareWrite()
			{
				Check(null != _frametrailer, "E5134-08: bad sequence.");
				Check(0 < _headerecords.Count, "E5134-08: bad record count.");
				ReplicationHeader RET = null;
				if (false == this.IsEmptyBuffer())
				{
					// replicator quanta committed
					this.Buffer.Position = 0;
					// Hashes the whole buffer from offset 0 and then rewinds it, so that
					// WriteFrameCommit copies the buffer from its start.
					var checksum = this.Buffer.ToSHA256();
					this.Buffer.Position = 0;
					// These values let the loader skip the content (FrameContentLength) and read
					// the extra header records (NumberOfHeaderRecords).
					_frameheader.FrameContentLength = this.Buffer.Length;
					_frameheader.LastRTS = _frametrailer.LastRTS;
					_frameheader.FrameContentChecksum = checksum;
					_frameheader.NumberOfHeaderRecords = _headerecords.Count;
					RET = _frameheader;
				}
				return RET;
			}
		}

		#region --- constructor & destructor (incl. static constructor) ---

		/// <summary>
		/// Initialize.
		/// </summary>
		public CUBE4711BackupFile()
		{
			this.ID = ObjectNumberFactory.GetNextID();
			_openwaiters = new WaitableEventQueue<OpenEvent>();
			_writewaiters = new WaitableEventQueue<WriteEvent>();
			// Without this comparer two arrays with equal bytes would be treated as different
			// keys.
			_contentrecords = new Dictionary<byte[], ContentReplicationRecord>(new ByteArrayComparer());
			_bindings = new Dictionary<string, ContentBindingRecord>();

			// Each event type is routed to exactly one handler.
			this.AddHandler<OpenEvent>(this.ProcessOpen);
			this.AddHandler<LoadedEvent>(this.ProcessLoaded);
			this.AddHandler<CloseEvent>(this.ProcessClose);
			this.AddHandler<WriteEvent>(this.ProcessWrite);
			this.AddHandler<WriteCompleteEvent>(this.ProcessWriteComplete);
			this.AddHandler<ReadEvent>(this.ProcessRead);
			this.AddHandler<ErrorEvent>(this.ProcessError);
		}

		#endregion -- constructor & destructor (incl. static constructor) --

		#region --- public properties ---

		public Func<byte[], Task<Stream>> ContentSource { get; set; }
		public Func<byte[], Stream, Task<byte[]>> ContentSink { get; set; }
		public Func<ContentBindingRecord[]> ContentBindings { get; set; }
		public string FileName { get; private set; }
		/// <summary>
		/// Passing default for both bounds returns every frame. This throws if read before loading,
		/// because _frames is then null.
		/// </summary>
		public IEnumerable<IReplicationFrame> Frames { get { return _frames.GetFrames(default, default); } }
		public ReplicationHeader Header { get { return _header; } }
		public int ID { get; }
		public bool IncludeBindings { get; set; }
		public bool IncludeContent { get; set; }
		/// <summary>
		/// True once a header exists, either loaded from the file or taken from an effective
		/// written header.
		/// </summary>
		public bool IsAvailable { get { return null != this.Header; } }
		public DateTime LastRTS { get { return _frames.LastRTS; } }
		public ReplicationTrailer Trailer { get; private set; }

		#endregion -- public properties --

		#region --- public methods ---

		public override string ToString()
			=> $"{this.GetType().Name}({this.ID})";

		#endregion -- public methods --

		#region --- internal & protected properties ---

		#region --- debug level handling ---

		protected bool Verbose { get { return ClassTrace.IsTraceEnabled(typeof(CUBE4711BackupFileVerboseTraceFlag)); } }
		protected bool ShowIO { get { return ClassTrace.IsTraceEnabled(typeof(CUBE4711BackupFileIOTraceFlag)); } }
		/// <summary>
		/// Read and write tracing are also turned on by the general IO flag.
		/// </summary>
		protected bool ShowWrite { get { return this.ShowIO || ClassTrace.IsTraceEnabled(typeof(CUBE4711BackupFileWriteTraceFlag)); } }
		protected bool ShowRead { get { return this.ShowIO || ClassTrace.IsTraceEnabled(typeof(CUBE4711BackupFileReadTraceFlag)); } }
		protected override bool ShowEvents { get { return ClassTrace.IsTraceEnabled(typeof(CUBE4711BackupFileEventsTraceFlag)); } }
		protected bool ShowWarnings { get { return this.Verbose; } }
		protected bool ShowSummary { get { return this.Verbose || ClassTrace.IsTraceEnabled(typeof(CUBE4711BackupFileSummaryTraceFlag)); } }
		protected bool ShowFrames { get { return this.Verbose; } }

		#endregion -- debug level handling --

		#endregion -- internal & protected properties --

		#region --- internal & protected methods ---

		/// <summary>
		/// Turns a failed condition into an ApplicationException that carries the message code.
		/// </summary>
		protected static void Check(bool condition, string message)
		{
			if (false == condition)
				throw new ApplicationException(message);
		}

		/// <summary>
		/// Frame and file headers are traced at Report severity and every other record at Debug.
		/// </summary>
		private LogSeverity GetRecordLogSeverity(ReplicationRecord record)
		{
			LogSeverity RET;
			if (record is ReplicationHeader
				|| record is BackupFileHeader)
			{
				RET = LogSeverity.Report;
			}
			else
			{
				RET = LogSeverity.Debug;
			}
			return RET;
		}

		/// <summary>
		/// Disposal only queues a close, so the cleanup runs later when entering Final.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			_ = this.QueueEvent(new CloseEvent());
		}

		/// <summary>
		/// Invocation mapping for asynchronous method.
		/// </summary>
		public Task Open(string filename)
		{
			// The returned task finishes when the file has loaded (Idle) or loading has failed.
			var evt = this.QueueEvent(new OpenEvent(filename));
			var RET = evt.Task;
			return RET;
		}

		/// <summary>
		/// Invocation mapping for asynchronous method.
		/// </summary>
		public Task Write(ReplicationReadResult records)
		{
			var evt = this.QueueEvent(new WriteEvent(records));
			var RET = evt.Task;
			return RET;
		}

		/// <summary>
		/// Invocation mapping for asynchronous method.
		/// </summary>
		public Task Close()
		{
			var evt = this.QueueEvent(new CloseEvent());
			var RET = evt.Task;
			return RET;
		}

		/// <summary>
		/// Invocation mapping for asynchronous method.
		/// </summary>
		public Task<ReplicationWriteParameters> GetRecords(ReplicationReadParameters p = null)
		{
			// A null argument becomes default parameters, which select every frame.
			p = p ?? new ReplicationReadParameters();
			var evt = this.QueueEvent(new ReadEvent(p));
			var RET = evt.Task;
			return RET;
		}

		protected override void OnEnterState(StateBase snew)
		{
			base.OnEnterState(snew);
			// LoadWork and WriteWork report back only by queuing events, so the state changes
			// again in later handlers and not inside this call.
			if (snew is Loading)
			{
				this.LoadWork();
			}
			else if (snew is Idle)
			{
				// work is done
				_openwaiters.Complete(null, null);
			}
			else if (snew is Writing w)
			{
				WriteWork(w.Trigger);
			}
			else if (this.State is Failed r)
			{
				_openwaiters.Complete(r.Error, null);
				_writewaiters.Complete(r.Error, null);
			}
			else if (this.State is Final)
			{
				this.OnEnterFinal();
			}
		}

		/// <summary>
		/// Fails all open and write waiters with ObjectDisposedException before the frame index is
		/// cleared.
		/// </summary>
		private void OnEnterFinal()
		{
			Exception error = new ObjectDisposedException(nameof(CUBE4711BackupFile));
			_openwaiters.Complete(error, null);
			_writewaiters.Complete(error, null);

			_frames?.Clear();
			base.Dispose(true);
		}

		private void ProcessOpen(OpenEvent e)
		{
			var enqueued = false;
			Exception error = null;
			try
			{
				if (this.State is Initial)
				{
					this.FileName = e.FileName;
					this.SetState(new Loading());
					// The waiter is queued only on the first open. If it is not queued, the event
					// completes at once, with a null error on success.
					enqueued = _openwaiters.Enqueue(e);
				}
				else if (this.State is Idle r)
				{
					// Reopening an already loaded file with the same name, ignoring case,
					// completes at once without loading it again.
					if (false == this.FileName.Equals(e.FileName, StringComparison.InvariantCultureIgnoreCase))
						throw new InvalidOperationException($"E4715-10: cannot open in state [{this.State}], filename mismatch ({this.FileName.Quote()}, {e.FileName.Quote()}).");
				}
				else
				{
					throw new InvalidOperationException($"E4711-06: cannot open in state [{this.State}].");
				}
			}
			catch (Exception exc)
			{
				error = exc;
			}
			if (false == enqueued)
				e.Complete(error);
		}

		private void ProcessLoaded(LoadedEvent e)
		{
			if (this.State is Loading l)
			{
				_frames = e.Frames;
				// An empty or missing file gives no last frame, so the header stays null and
				// IsAvailable stays false.
				_header = _frames.LastFrame?.Header;

				this.Trace(Verbose, $"M5134-22: CUBE backup from {this.LastRTS:O} loaded including {_frames.Count} frame(s).");

				// Bindings stored in the loaded frames are registered before any write can run.
				this.LoadHeaderRecords();
				this.SetState(new Idle());
			}
			else
			{
				this.ReportUnhandledEvent(e);
			}
		}

		private void ProcessClose(CloseEvent e)
		{
			if (false == this.State is Final)
				this.SetState(new Final());
		}

		private void ProcessWrite(WriteEvent e)
		{
			bool enqueued = false;
			Exception error = null;
			try
			{
				// Only one write runs at a time; a write sent in any other state fails at once.
				if (this.State is Idle)
				{
					this.SetState(new Writing(e));
					enqueued = _writewaiters.Enqueue(e);
				}
				else
				{
					throw new InvalidOperationException($"E4711-07: cannot write in state [{this.State}].");
				}
			}
			catch (Exception exc)
			{
				error = exc;
			}
			if (false == enqueued)
				e.Complete(error);
		}

		private void ProcessWriteComplete(WriteCompleteEvent e)
		{
			if (this.State is Writing state)
			{
				_writewaiters.Complete(null, null);
				// The trailer from the received result is recorded even when no frame was
				// committed.
				this.Trailer = e.Trigger.ReadResult.Trailer;
				this.SetState(new Idle());
			}
			else
			{
				this.ReportUnhandledEvent(e);
			}
		}

		private void ProcessRead(ReadEvent e)
		{
			Exception error = null;
			try
			{
				if (this.State is Idle)
				{
					// Reading runs inside the handler and needs the Idle state, so it never
					// overlaps a write.
					e.Result = this.ReadWork(e.Parameters);
				}
				else
				{
					throw new InvalidOperationException($"E4712-21: cannot read in state [{this.State}].");
				}
			}
			catch (Exception exc)
			{
				error = exc;
			}
			e.Complete(error);
		}

		private void ProcessError(ErrorEvent e)
		{
			// Only the first error is recorded; later errors while Failed are reported as
			// unhandled.
			if (false == this.State is Failed)
			{
				this.SetState(new Failed(e.Error));
			}
			else
			{
				this.ReportUnhandledEvent(e);
			}
		}

		private void LoadWork()
		{
			using (var h = new PerformanceEvent("CUBE.Repository.Backup.Load"))
			{
				try
				{
					this.Trace(Verbose, $"R4711-08: CUBE backup loading file {this.FileName.Quote()} ...");
					ReplicationFrameCollection frames;
					// A file that does not exist gives an empty index; the file is created by the
					// first commit.
					if (File.Exists(this.FileName))
					{
						frames = this.LoadReplicationFrames();
						h.NumberOfEvents = frames.Count;
					}
					else
					{
						frames = new ReplicationFrameCollection();
					}
					_ = this.QueueEvent(new LoadedEvent(frames));
				}
				catch (Exception error)
				{
					_ = this.QueueEvent(new ErrorEvent(error));
				}
			}
		}

		/// <summary>
		/// Load replication-frame object structure from backup file.
		/// 
		/// <exception cref="BackupFormatException">Exception due corrupted backup file image or implementation defect.</exception>
		/// </summary>
		/// <returns></returns>
		private ReplicationFrameCollection LoadReplicationFrames()
		{
			object deserialized;
			ReplicationFrame previous = null;
			ReplicationFrameCollection RET = new ReplicationFrameCollection();
			List<object> header = null;
			using (var stream = File.OpenRead(FileName))
			using (var reader = new BinaryReader(stream))
			{
				RET.SetHeader(LoadFileHeader(reader));
				while (stream.Position < stream.Length)
				{
					// load replication-frame header
					var position = stream.Position;
					// Every frame must begin with a ReplicationHeader record; anything else in
					// that place is treated as a corrupt file.
					deserialized = Serializer.DeserializeFromReader(reader);
					if (deserialized is ReplicationHeader ReplicationHeader)
					{
						Check(null != ReplicationHeader.FrameContentChecksum
							, "E5134-19: missing checksum.");
						Check(0 < ReplicationHeader.NumberOfHeaderRecords
							, $"E5134-19: header record count.");
						// capture header-record(s) (the first one is the replicate frame header)
						var count = ReplicationHeader.NumberOfHeaderRecords - 1;
						foreach (var idx in Enumerable.Range(0, count))
						{
							header = header ?? new List<object>();
							header.Add(Serializer.DeserializeFromReader(reader));
						}
						// save replication frame render position
						var limit = stream.Position + ReplicationHeader.FrameContentLength;
						// prepare replication-frame reader
						var nfi = new ReplicationFrameFromFile(ReplicationHeader, position, limit, header);
						// Checks the chain of timestamps between neighbouring frames as they are
						// read from disk; AddFrame then checks the normalized key against the
						// collection.
						LoadCheckPrevious(ref previous, nfi);
						RET.AddFrame(nfi);
						// skip replication-frame content
						stream.Position = limit;
					}
					else
					{
						throw new BackupFormatException("E5134-15: CUBE backup header expected.");
					}
				}
			}
			return RET;
		}

		/// <summary>
		/// Load replication records between the given file positions.
		/// </summary>
		/// <param name="start"></param>
		/// <param name="limit"></param>
		private IEnumerable<ReplicationRecord> LoadReplicationRecords(long start, long limit)
		{
			var RET = new List<ReplicationRecord>();

			using (var stream = File.OpenRead(this.FileName))
			{
				using (var reader = new BinaryReader(stream))
				{
					stream.Position = start;
					// Reads every record between the two offsets. When ReadWork spans several
					// frames, their header records are included, and all but the ReplicationHeader
					// are returned.
					while (stream.Position < limit)
					{
						var deserialized = Serializer.DeserializeFromReader(reader);
						if (deserialized is ReplicationRecord record)
						{
							this.Trace(ShowRead || deserialized is ReplicationFrameRecord,
								$"M4711-10: ====> {record.ToDebugString()}",
								ObjectDebugFormatter.ToDebugString(deserialized));
							switch (deserialized)
							{
								// standalone record captured by context (persistent during processing frame)
								case ReplicationHeader _:
								case ReplicationTrailer _:
									break;
								// content stream record (is VOLATILE !!!)
								case ContentStreamRecord csrecord:
									// Content bytes follow this record directly in the file, so
									// they must be consumed here before the next record is read.
									LoadContentStream(csrecord, reader);
									break;
								// content storage record
								case ContentReplicationRecord cr:
									// batch content description record
									CaptureContentRecord(cr);
									RET.Add(record);
									break;
								// standalone record supporting transmission
								default:
									RET.Add(record);
									break;
							}
						}
						else
						{
							// WARNING: received record not supported
							this.Warning(true, $"E4711-09: record [{deserialized}] not supported, ignored.");
						}
					}
				}
			}
			this.Trace(Verbose,
				$"M5131-04: backup replication-frame including {RET.Count} records loaded:",
				ObjectDebugFormatter.ToDebugString(RET));
			return RET;
		}

		/// <summary>
		/// Before setting previous to the current frame, requires that frame to start exactly at
		/// the previous frame's LastRTS.
		/// </summary>
		private void LoadCheckPrevious(ref ReplicationFrame previous, ReplicationFrame frame)
		{
			if (null != previous)
			{
				// ensure continuous replication-time-stamp
				Check(previous.Header.LastRTS == frame.Header.AfterRTS
					, "E5134-20: RTS gap.");
			}
			previous = frame;
		}

		/// <summary>
		/// Capture header records.
		/// </summary>
		private void LoadHeaderRecords()
		{
			// Bindings can only be found in header records, so frame content is not scanned here.
			var contentbindings = from f in _frames.Frames
								  from r in f.HeaderRecords ?? Enumerable.Empty<object>()
								  where r is ContentBindingRecord
								  select r as ContentBindingRecord;
			foreach (var binding in contentbindings)
			{
				this.BindingRegister(binding);
			}
		}

		/// <summary>
		/// Restore a content stream into the content sink.
		/// </summary>
		/// <param name="csrecord"></param>
		/// <param name="r"></param>
		private void LoadContentStream(ContentStreamRecord csrecord, BinaryReader r)
		{
			Check(null != this.ContentSink, "E5130-05: CUBE content sink required to restore content.");
			// The content length is checked against a fixed limit of 16 * 1024 * 1024 bytes before
			// any bytes are handed to the sink.
			Check(csrecord.ContentLength <= 16 * 1024 * 1024, "E5133-02: content-length 16M exceeded.");
			// The position after the content is worked out from the record's length, not from how
			// far the sink read.
			var position = r.BaseStream.Position;
			byte[] key;
			using (var partial = new PartialReadStream(r.BaseStream, csrecord.ContentLength))
			{
				// Blocks on the sink's task. The sink must return the same key it was given,
				// checked byte by byte.
				key = this.ContentSink(csrecord.ContentKey, partial).Result;
				Check(key.SequenceEqual(csrecord.ContentKey), "E5130-06: content-key mismatch.");
			}
			// Example: with the content starting at offset 500 and ContentLength 1000, reading
			// goes on at 1500 even if the sink read less.
			r.BaseStream.Position = position + csrecord.ContentLength;
		}

		/// <summary>
		/// Appends the records of one Write call to the current frame buffer, and commits the frame
		/// to the file when an effective trailer closes it.
		/// </summary>
		private void WriteWork(WriteEvent trigger)
		{
			int countrecords = 0;
			var rr = trigger.ReadResult;
			bool rts_captured = false;

			try
			{
				// Throws before any state changes if the header or trailer is missing, or if the
				// storage key or timestamp does not match.
				WriteCheck(rr);
				// capture effective header with instant persistence/acquisition of frame buffer
				var fs = WriteFrameAcquire(rr.Header);

				// collect all persistent replication records in the stack before commit
				using (var writer = new BinaryWriter(fs.Buffer, Encoding.UTF8, leaveOpen: true))
				{
					// write replication records buffered in stack
					foreach (var record in trigger.ReadResult.Records)
					{
						// PopulateRecord returns null for content records that are already known,
						// and these are skipped.
						var repl = PopulateRecord(record);
						if (null != repl)
						{
							countrecords += this.WriteRecord(writer, repl);
						}
					}
					// persist effective frame trailer
					if (rr.Trailer.IsEffective)
					{
						rts_captured = true;
						// NOTE: this machine can inject extra header-records, for example binding inquires
						if (fs.SetTrailer(rr.Trailer))
						{
							countrecords += this.WriteRecord(writer, rr.Trailer);
						}
					}
				}

				this.Trace(ShowSummary,
					$"M4715-11: CUBE backup wrote {countrecords} record(s) into frame buffer ({fs.Buffer.Length}).",
					ObjectDebugFormatter.ToDebugString(rr.Header),
					ObjectDebugFormatter.ToDebugString(rr.Trailer));

				// commit to file
				if (rts_captured)
				{
					this.WriteFrameCommit();
					this.Trailer = rr.Trailer;
				}
				_ = this.QueueEvent(new WriteCompleteEvent(trigger));
			}
			catch (Exception error)
			{
				// Any failure moves the object to Failed, so that later writes are refused.
				this.Warning(true, $"W5130-04: backup file writing error: {error.Message}", error);
				_ = this.QueueEvent(new ErrorEvent(error));
			}
		}

		/// <summary>
		/// Persist replication-header in memory, acquire save-as memory stream object.
		/// 
		/// <exception cref="ApplicationException">Bad frame sequence.</exception>
		/// </summary>
		/// <param name="header"></param>
		private FrameState WriteFrameAcquire(ReplicationHeader header)
		{
			// An effective header starts a new frame and needs no open frame. A non-effective
			// header continues the open frame and needs one.
			if (header.IsEffective)
			{
				Check(null == _fs, "R5134-06: bad sequence.");
				_fs = new FrameState(header);
				_header = header;
			}
			else
			{
				Check(null != _fs, "R5134-07: bad sequence.");
			}
			return _fs;
		}

		/// <summary>
		/// Commit the frame buffer to the backup file.
		/// </summary>
		private void WriteFrameCommit()
		{
			Check(null != _fs, "E5134-09: frame-buffer unavailable.");
			var fs = _fs;
			// PrepareWrite must run before the header records are written, because it fills the
			// header's length, checksum and record count.
			var header = fs.PrepareWrite();
			if (null != header)
			{
				// NOTE: HeaderRecords can have extra injected header after PrepareWrite() captured trailer
				var nfi = new ReplicationFrameFromCatalog(header);
				// Append mode creates a missing file and positions the stream at its end.
				using (Stream xfs = File.Open(FileName, FileMode.Append))
				using (BinaryWriter writer = new BinaryWriter(xfs, Encoding.UTF8, leaveOpen: true))
				{
					// The append stream is positioned at the end, so Length is the test for an
					// empty file; only an empty file gets the tag and file header, written once
					// before the first frame, which then starts after them.
					var position = xfs.Length;
					nfi.PositionStart = xfs.Length;
					if (0 == position)
					{
						// we are about to start file
						WriteFileHeader(writer, nfi.Header);
						nfi.PositionStart = xfs.Length;
					}
					// write header record(s)
					foreach (var record in fs.HeaderRecords)
					{
						this.WriteRecord(writer, record);
					}
					// commit content of the frame buffer
					fs.Buffer.CopyTo(xfs);
					nfi.PositionLimit = xfs.Length;
					this.Trace(ShowFrames, $"M5134-14: CUBE backup frame written [{position}..{xfs.Length}].");
				}
				// Adding the frame here lets GetRecords read it without loading the file again;
				// AddFrame also enforces the timestamp chain.
				_frames.AddFrame(nfi);
			}
			_fs.Dispose();
			_fs = null;
		}

		/// <summary>
		/// Validate the received replication frame against the backup state.
		/// </summary>
		/// <param name="rr"></param>
		private void WriteCheck(ReplicationReadResult rr)
		{
			Check(null != rr.Header && null != rr.Trailer, "E4712-17: replication frame required.");
			// These checks apply only once both a header and a trailer are known, which means
			// after a previous write.
			if (null != this.Header && null != this.Trailer)
			{
				Check(ByteArrayComparer.CompareS(this.Header.StorageKey, rr.Header.StorageKey) == 0
					, "E4712-18: storage key mismatch.");
				if (rr.Header.IsEffective)
				{
					// A new frame may not start before the last applied timestamp.
					Check(this.Trailer.LastRTS <= rr.Header.AfterRTS
						, $"E4712-19: replication timestamp mismatch: applied: {this.Trailer.LastRTS:O} received: {rr.Header.AfterRTS:O}");
				}
				this.Trace(Verbose, $"M4712-20: continue backup ...");
			}
			else
			{
				this.Trace(Verbose, $"M4712-20: initiating backup ...");
			}
		}

		/// <summary>
		/// Write a replication record, returns the number of records written.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="record"></param>
		private int WriteRecord(BinaryWriter writer, ReplicationRecord record)
		{
			int count = 0;
			if (record is ContentReplicationRecord content && null == content.Content)
			{
				// store handle only (without content)
				if (this.IncludeContent)
				{
					this.WriteContentStream(writer, content);
					++count;
				}
				else if (this.IncludeBindings)
				{
					// NOTE: engage local binding inquiry
					this.WriteInquireBindings();
				}
			}

			this.Trace(ShowWrite, GetRecordLogSeverity(record),
				$"M4711-05: <==== {record.ToDebugString()} ...",
				ObjectDebugFormatter.ToDebugString(record));
			Serializer.SerializeToWriter(writer, record);
			++count;

			// Recorded after serializing, so PopulateRecord can skip the same content key later.
			if (record is ContentReplicationRecord cr)
			{
				// batch content description record
				CaptureContentRecord(cr);
			}

			return count;
		}

		/// <summary>
		/// Collects the local bindings at most once per frame and adds only the newly registered
		/// ones to the frame's header records. Throws when no frame is open.
		/// </summary>
		private void WriteInquireBindings()
		{
			Check((null != _fs), "M5134-28: frame state required.");
			if (false == (_fs?.WasLocalBindingInquired ?? true))
			{
				_fs.WasLocalBindingInquired = true;
				if (null != this.ContentBindings)
				{
					this.Warning(true, $"U4632-03: ##### implementation incomplete #####");
					var records = this.ContentBindings()
								.Where(this.BindingRegister)
								.ToList();
					_fs.AddHeaderRecords(records);
				}
			}
		}

		/// <summary>
		/// Write the content stream of a content record.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="crepl"></param>
		private void WriteContentStream(BinaryWriter writer, ContentReplicationRecord crepl)
		{
			Check(null != ContentSource, "E5130-03: content-source required.");
			// Blocks on the source's task; the stream's Length sets ContentLength, so the stream
			// must report its length.
			using (var ss = ContentSource(crepl.ContentKey).Result)
			{
				this.Trace(true, $"R5130-02: CUBE backup include content {DigestFormatter.To20String(crepl.ContentKey)} ...");
				var content = new ContentStreamRecord();
				content.ContentKey = crepl.ContentKey;
				content.ContentLength = ss.Length;
				this.Trace(ShowWrite, LogSeverity.Information,
					$"R5130-02: <==== {((ReplicationRecord)content).ToDebugString()} ({content.ContentLength}) ...",
					ObjectDebugFormatter.ToDebugString(content));
				// The raw bytes must follow this record directly, because LoadContentStream reads
				// exactly ContentLength bytes right after it.
				Serializer.SerializeToWriter(writer, content);
				// append stream image
				ss.CopyTo(writer.BaseStream);
			}
		}

		/// <summary>
		/// Capture replication records.
		/// </summary>
		/// <param name="parameters"></param>
		private ReplicationWriteParameters ReadWork(ReplicationReadParameters parameters)
		{
			var RET = new ReplicationWriteParameters();
			// Frames are contiguous in the file, so one read from the first frame's start to the
			// last frame's limit covers the whole range.
			var frames = _frames.GetFrames(parameters.RTSAfter, parameters.RTSBefore).ToList();
			if (0 == frames.Count)
			{
				RET.Records = new List<ReplicationRecord>();
				return RET;
			}
			RET.Records = this.LoadReplicationRecords(frames.First().PositionStart, frames.Last().PositionLimit)
							.ToList();
			return RET;
		}

		/// <summary>
		/// Store header in the backup file.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="frameheader"></param>
		private void WriteFileHeader(BinaryWriter writer, ReplicationHeader frameheader)
		{
			var header = new BackupFileHeader();
			header.Format = 5145;
			header.CreatorID = Guid.NewGuid().ToByteArray().ToHex();
			header.CreationTime = DateTime.UtcNow;
			header.StorageIdentifier = frameheader.StorageKey;
			header.MachineName = Environment.MachineName;

			// The loader reads this tag back as four raw bytes decoded as UTF-8.
			writer.Write(FileTag.ToUTF8());
			// The file header goes through WriteRecord, so it is serialized like any other record.
			this.WriteRecord(writer, header);
		}

		/// <summary>
		/// Load the backup file header.
		/// </summary>
		/// <returns></returns>
		private BackupFileHeader LoadFileHeader(BinaryReader reader)
		{
			var stream = reader.BaseStream;
			BackupFileHeader RET = null;
			// An empty file has no header and gives null.
			if (stream.Position < stream.Length)
			{
				RET = new BackupFileHeader();
				var tag = Encoding.UTF8.GetString(reader.ReadBytes(4));
				if (tag != FileTag)
					throw new BackupFormatException($"E5145-04: CUBE backup file-header tag mismatch.");
				if (!(Serializer.DeserializeFromReader(reader) is BackupFileHeader deserialized))
					throw new BackupFormatException("E5145-02: CUBE backup file-header expected.");
				RET = deserialized;
			}
			return RET;
		}

		/// <summary>
		/// Registers a binding once per machine-name and URI pair, using '.' for a missing part and
		/// ignoring case. Returns true only for a new key, which lets it serve as a filter for new
		/// bindings.
		/// </summary>
		private bool BindingRegister(ContentBindingRecord record)
		{
			bool RET = false;
			var urikey = new[]
						{
							record.MachineName ?? ".",
							record.URI ?? "."
						}.ToSeparatorList("|")
						 .ToLower();
			if (false == _bindings.ContainsKey(urikey))
			{
				_bindings.Add(urikey, record);
				this.Trace(true, $"M5134-29: CUBE backup binding {record.URI.Quote()} registered ({urikey}).");
				RET = true;
			}
			return RET;
		}

		private ContentReplicationRecord TryLookupContent(byte[] contentkey)
		{
			ContentReplicationRecord RET;
			lock (_contentrecords)
			{
				_ = _contentrecords.TryGetValue(contentkey, out RET);
			}
			return RET;
		}

		/// <summary>
		/// A record with no inline content is kept when IncludeContent is on, and that needs a
		/// ContentSource unless the content is already stored. Otherwise a record with an unknown
		/// key is kept and one with a known key gives null, so it is skipped.
		/// </summary>
		private ReplicationRecord PopulateRecord(ReplicationRecord record)
		{
			ReplicationRecord RET;
			if (record is ContentReplicationRecord crepl)
			{
				// check storage deposit
				var storedval = this.TryLookupContent(crepl.ContentKey);
				// check if content needed
				if (null == crepl.Content && this.IncludeContent)
				{
					// storage content unavailable (incl. content missing)
					if (null == storedval || null == storedval.Content)
					{
						if (null == this.ContentSource)
						{
							throw new NotSupportedException($"E4739-04: content source required.");
						}
					}
					RET = crepl;
				}
				else if (null == storedval)
				{
					RET = crepl;
				}
				else
				{
					RET = null;
				}
			}
			else
			{
				RET = record;
			}
			return RET;
		}

		private void CaptureContentRecord(ContentReplicationRecord cr)
		{
			lock (_contentrecords)
			{
				// A stored entry is replaced only when it has no content and the new record has
				// some, so known content is never dropped.
				if (false == _contentrecords.TryGetValue(cr.ContentKey, out var stored)
					|| (null == stored.Content && null != cr.Content))
				{
					// add content binding record
					_contentrecords[cr.ContentKey] = cr;
				}
			}
		}

		#endregion -- internal & protected methods --

	}
}
