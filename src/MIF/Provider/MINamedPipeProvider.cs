/*
 * Serves status and query requests from client processes over a named pipe, driven as an
 * event-queue state machine. Start moves the object from Initial to Running, and entering Running
 * queues the first pipe initiate; each initiate creates a server pipe instance and waits for a
 * client. Each connection gets its own context and another instance starts waiting at once. Every
 * asynchronous callback only queues an event, so reads, writes, errors and state changes are all
 * handled by the event processors. Per client, bytes build up in the context's input stream until
 * the serializer sees a whole frame; the request is dispatched, the reply is framed into the
 * output stream and written, both streams are cleared, and reading resumes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;

using Common;
using Common.Stateful;

using MIF.Abstract;
using MIF.Data;
using MIF.Diagnostics;
using MIF.Extensions;
using MIF.Serialization;

namespace MIF.Provider
	{
	public class MINamedPipeProvider : MIProvider
		{
		/// <summary>
		/// 1 &lt;&lt; 12 is 4096 bytes per read; a longer frame takes several reads, each appended
		/// to the context's input stream.
		/// </summary>
		const int BufferSize = 1 << 12;

		public string PipeName
			{
			get => _pipename.Value;
			}

		/// <summary>
		/// The one instance currently waiting for a client; it is set to null once a connection is
		/// taken, and it is disposed on entry to Final.
		/// </summary>
		NamedPipeServerStream _waitingpipe;
		/// <summary>
		/// Connected clients keyed by their pipe; entries are added on connect and removed in
		/// ContextClose.
		/// </summary>
		readonly Dictionary<NamedPipeServerStream, PipeContext> _pipes;
		/// <summary>
		/// The factory runs once, on first access to PipeName, so the name is derived and logged a
		/// single time.
		/// </summary>
		readonly Lazy<string> _pipename;

		MISerializer Serializer { get; }

		public MINamedPipeProvider()
			{
			_pipename = new Lazy<string>(ValidatePipeName);
			_pipes = new Dictionary<NamedPipeServerStream, PipeContext>();
			Serializer = new MISerializer();

			AddHandler<StartEvent>(ProcessStart);
			AddHandler<DisposeEvent>(ProcessDispose);
			AddHandler<PipeInitiateEvent>(ProcessPipeInitiate);
			AddHandler<PipeConnectedEvent>(ProcessPipeConnected);
			AddHandler<ReadStartEvent>(ProcessReadStart);
			AddHandler<ReadCompleteEvent>(ProcessReadComplete);
			AddHandler<WriteStartEvent>(ProcessWriteStart);
			AddHandler<WriteCompleteEvent>(ProcessWriteComplete);
			AddHandler<PipeErrorEvent>(ProcessPipeError);

			this.AddHandler<QueryEvent>(ProcessQuery);
			}
		#region Overrides

		protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(MINamedPipeProviderEventsTraceFlag));
		protected override bool Verbose => base.Verbose || ClassTrace.IsTraceEnabled(typeof(MINamedPipeProviderVerboseTraceFlag));

		public override string ToString() => GetType().Name;

		#endregion

		#region Debug

		/// <summary>
		/// Writes only when ShowIO is on; the header pads the provider's name to 30 characters.
		/// </summary>
		protected void TraceIO(string message, params object[] data)
			{
			if(ShowIO)
				{
				Log.Create(LogSeverity.Debug).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
				}
			}

		#endregion

		#region Initiate

		string ValidatePipeName()
			{
			// The name comes from the current process ID.
			string name = Converters.MIPipeNameGenerator.GetPipeName(Process.GetCurrentProcess().Id);
			Trace(Verbose, "M4093-08: using pipe " + name.Quote() + " for MI provider.");
			return name;
			}

		byte[] AllocateBuffer() => new byte[BufferSize];

		#endregion

		#region Control

		/// <summary>
		/// Only queues the request; the move to Running happens when StartEvent is processed.
		/// </summary>
		public void Start() => QueueEvent(new StartEvent());
		#endregion



		#region Event handlers
		protected class Running : StatefulObject.StateBase
			{
			public Running()
				{
				}
			}

		protected class PipeContextEvent : StatefulObject.EventBase
			{
			public PipeContext PC { get; }
			public PipeContextEvent(PipeContext pc) => PC = pc;
			}

		protected class StartEvent : StatefulObject.EventBase
			{
			}

		protected class PipeInitiateEvent : StatefulObject.EventBase
			{
			}

		protected class PipeConnectedEvent : StatefulObject.EventBase
			{
			public IAsyncResult AR { get; }
			public PipeConnectedEvent(IAsyncResult ar) => AR = ar;
			}

		protected class PipeErrorEvent : PipeContextEvent
			{
			public readonly Exception Error;
			public PipeErrorEvent(PipeContext pc, Exception error) : base(pc) => Error = error;
			}

		protected class ReadStartEvent : PipeContextEvent
			{
			/// <summary>
			/// Allocated when the event is first processed and reused each time the same event is
			/// queued again for the next chunk of one message.
			/// </summary>
			public byte[] Buffer;
			public ReadStartEvent(PipeContext pc) : base(pc)
				{
				}
			}

		protected class ReadCompleteEvent : PipeContextEvent
			{
			/// <summary>
			/// Kept so the completion can find the buffer the bytes landed in and can requeue the
			/// same start event.
			/// </summary>
			public readonly ReadStartEvent Start;
			public readonly IAsyncResult AR;
			public int Bytes;
			public ReadCompleteEvent(ReadStartEvent start, IAsyncResult ar) : base(start.PC)
				{
				Start = start;
				AR = ar;
				}
			}

		protected class WriteStartEvent : PipeContextEvent
			{
			public WriteStartEvent(PipeContext pc) : base(pc)
				{
				}
			}

		protected class WriteCompleteEvent : PipeContextEvent
			{
			public readonly IAsyncResult AR;
			public WriteCompleteEvent(PipeContext pc, IAsyncResult ar) : base(pc) => AR = ar;
			}
		#endregion

		#region StatefulObject
		/// <summary>
		/// Entering Running starts the first listen. Entering Final disposes the waiting instance,
		/// and ProcessPipeConnected ignores the ObjectDisposedException that a wait ended this way
		/// produces.
		/// </summary>
		protected override void OnStateChanged(StatefulObject.StateBase sold, StatefulObject.StateBase snew)
			{
			base.OnStateChanged(sold, snew);

			if(snew is Running)
				{
				QueueEvent(new PipeInitiateEvent());
				}
			else if(snew is Final)
				{
				_waitingpipe?.Dispose();
				}
			}
		#endregion

		#region Event Processors

		void ProcessStart(StartEvent e)
			{
			// A repeated Start, or one after Final, changes nothing.
			if(State is Initial)
				{
				SetState(new Running());
				}
			}

		void ProcessPipeInitiate(PipeInitiateEvent e)
			{
			// Pipes are created only while Running; otherwise the event is reported as unhandled.
			if(State is Running)
				{
				try
					{
					var pipe = CreatePipe();
					pipe.BeginWaitForConnection((ar) => QueueEvent(new PipeConnectedEvent(ar)), pipe);
					Trace("M4093-09: MI provider waiting on " + PipeName.Quote() + " ...");
					// Stored only after the wait has begun. If creation fails, an ErrorEvent is
					// queued instead and no further listen is queued here.
					_waitingpipe = pipe;
					}
				catch(Exception exc)
					{
					QueueEvent(new ErrorEvent(exc));
					}
				return;
				}

			ReportUnhandledEvent(e);
			}

		void ProcessPipeConnected(PipeConnectedEvent e)
			{
			// Holds a pipe this method still owns. It becomes null once a PipeContext takes the
			// pipe, so the finally block disposes only a pipe whose EndWaitForConnection threw.
			NamedPipeServerStream npss = null;

			try
				{
				// A null here means no wait is pending, so no context is made and the code only
				// listens again.
				if(_waitingpipe != null)
					{
					npss = _waitingpipe;
					_waitingpipe = null;
					npss.EndWaitForConnection(e.AR);
					var pc = new PipeContext(npss);
					_pipes.Add(pc.Pipe, pc);
					QueueEvent(new ReadStartEvent(pc));
					npss = null;
					}

				// Listening starts again after every connection so the next client can connect.
				QueueEvent(new PipeInitiateEvent());
				}
			catch(ObjectDisposedException) // Pipe shut down while waiting.
				{ }
			catch(Exception exc)
				{
				Warning("W4093-06: MIF pipe server error [" + exc.GetType().Name + "]: " + exc.Message, exc);
				QueueEvent(new PipeInitiateEvent());
				}
			finally
				{
				npss?.Dispose();
				}
			}

		void ProcessReadStart(ReadStartEvent e)
			{
			var pc = e.PC;
			try
				{
				e.Buffer = e.Buffer ?? AllocateBuffer();
				e.PC.Pipe.BeginRead(e.Buffer, 0, e.Buffer.Length, (ar) => QueueEvent(new ReadCompleteEvent(e, ar)), null);
				}
			catch(Exception exc)
				{
				QueueEvent(new PipeErrorEvent(pc, exc));
				}
			}

		void ProcessReadComplete(ReadCompleteEvent e)
			{
			var pc = e.PC;
			var pipe = pc.Pipe;

			try
				{
				e.Bytes = pipe.EndRead(e.AR);

				// Zero bytes means the client closed its end; the context is also closed if the
				// provider has left Running.
				if(0 < e.Bytes && State is Running)
					{
					pc.Input.Write(e.Start.Buffer, 0, e.Bytes);
					if(IsReadMessageComplete(pc))
						{
						TransactBegin(pc);
						}
					else
						{
						// The frame is still partial, so the same start event reads the next chunk
						// into the same buffer.
						QueueEvent(e.Start);
						}
					}
				else
					{
					ContextClose(pc);
					}
				}
			catch(Exception exc)
				{
				QueueEvent(new PipeErrorEvent(pc, exc));
				}
			}

		void ProcessWriteStart(WriteStartEvent e)
			{
			var pc = e.PC;
			var pipe = pc.Pipe;

			try
				{
				// Copies the whole framed reply; for example, a 120-byte output stream gives a
				// 120-byte write.
				var bytes = pc.Output.ToArray();
				pipe.BeginWrite(bytes, 0, bytes.Length, (ar) => QueueEvent(new WriteCompleteEvent(pc, ar)), null);
				}
			catch(Exception exc)
				{
				QueueEvent(new PipeErrorEvent(pc, exc));
				}
			}

		void ProcessWriteComplete(WriteCompleteEvent e)
			{
			var pc = e.PC;
			var pipe = pc.Pipe;

			try
				{
				pipe.EndWrite(e.AR);
				// Both streams are cleared before the next read, so the next request's bytes start
				// at offset 0.
				pc.TransactionCompleted();
				QueueEvent(new ReadStartEvent(pc));
				}
			catch(Exception exc)
				{
				QueueEvent(new PipeErrorEvent(pc, exc));
				}
			}

		void ProcessPipeError(PipeErrorEvent e)
			{
			var pc = e.PC;
			Warning("W4095-08: MI provider pipe error:\n" + e.Error.ToSummaryString(), e.Error);
			// Closing the pipe ends this client's exchange.
			pc.Pipe.Close();
			}

		void ProcessDispose(DisposeEvent e)
			{
			// Final is entered once; OnStateChanged then disposes the waiting instance.
			if(!(State is Final))
				{
				SetState(new Final());
				}
			}

		/// <summary>
		/// The query goes to the manager asynchronously, and the event completes later in
		/// CompleteQuery. If Query throws at once, e.Result carries the exception and the event
		/// completes here.
		/// </summary>
		void ProcessQuery(QueryEvent e)
			{
			var succeeded = false;
			Exception exc = null;

			try
				{
				Trace(ShowIO, "M4109-02: MI ====> query:", e.Parameters.ToDebugString());
				// ContinueWith runs whether the task faulted or not; CompleteQuery checks which
				// case applies.
				MIManager.Instance.Query(e.Parameters).ContinueWith((t) => CompleteQuery(t, e));
				succeeded = true;
				}
			catch(Exception exc2)
				{
				e.Result = CreateResult().WithException(exc2);
				Trace(ShowIO, "W4109-92: MI <##### result:", e.Result.ToDebugString());
				}

			if(!succeeded)
				{
				e.Complete(exc);
				}
			}

		void CompleteQuery(Task<MIResult> t, QueryEvent e)
			{
			// For a faulted task this is the task's AggregateException, which is wrapped into the
			// result instead of reading t.Result.
			var exc = t.Exception;
			if(exc != null)
				{
				e.Result = CreateResult().WithException(exc);
				Trace(ShowIO, "W4109-02: MI <##### result:", e.Result.ToDebugString());
				}
			else
				{
				e.Result = t.Result;
				Trace(ShowIO, "M4109-02: MI <==== result:", e.Result.ToDebugString());
				}

			Trace("M5177-19: @CompleteQuery [" + e + "] ...");
			e.Complete(null);
			}

		#endregion


		NamedPipeServerStream CreatePipe()
			{
			// Up to 10 concurrent instances share this name; further connections fail until one is
			// released.
			// Pipe access rules exist on Windows only; elsewhere the pipe's socket file permissions
			// apply.
			var security = OperatingSystemDetector.IsWindows ? CreatePipeSecurity() : null;
			// The arguments are two-way transfer, byte mode, asynchronous operations and default
			// buffer sizes (0).
			var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 10, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, security);
			return pipe;
			}

		/// <summary>
		/// Grants authenticated users read and write of data and attributes, reading of
		/// permissions, and creation of further instances of the pipe.
		/// </summary>
		PipeSecurity CreatePipeSecurity()
			{
			var sid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
			var ps = new PipeSecurity();
			ps.AddAccessRule
				(
				new PipeAccessRule
					(
					sid,
					PipeAccessRights.ReadData |
					PipeAccessRights.WriteData |
					PipeAccessRights.ReadAttributes |
					PipeAccessRights.WriteAttributes |
					PipeAccessRights.ReadExtendedAttributes |
					PipeAccessRights.WriteExtendedAttributes |
					PipeAccessRights.CreateNewInstance |
					PipeAccessRights.ReadPermissions,
					AccessControlType.Allow
					)
				);

			return ps;
			}

		/// <summary>
		/// Completeness is judged by the serializer over the whole accumulated input, not over the
		/// last chunk.
		/// </summary>
		bool IsReadMessageComplete(PipeContext pc) => Serializer.IsFrameComplete(pc.Input);

		void ContextClose(PipeContext pc)
			{
			// Disconnects first, then drops the map entry, then disposes the pipe and both
			// streams.
			pc.Pipe.Disconnect();
			_pipes.Remove(pc.Pipe);
			pc.Dispose();
			}

		/// <summary>
		/// A status request is answered at once and its write queued. A query is answered when its
		/// task finishes, through TransactComplete. Any other type throws, and the catch in
		/// ProcessReadComplete turns that into a PipeErrorEvent.
		/// </summary>
		void TransactBegin(PipeContext pc)
			{
		object request = null;
		object response = null;

			request = Serializer.DeserializeFrame(pc.Input);

			if(request is MIStatus ms)
				{
				TraceIO("M4096-12: ----> STATUS  " + pc.Input.Length.ToString("D6"), ms.ToDebugString());
				response = Status(ms);
				}
			else if(request is MIQuery mq)
				{
				TraceIO("M4096-11: ----> QUERY  " + pc.Input.Length.ToString("D6"), mq.ToDebugString());
				Query(mq).ContinueWith((t) => TransactComplete(pc, t));
				}
			else
				{
				throw new NotSupportedException("E4094-05: MI provider message [" + request + "] was not supported.");
				}

			// In the query branch response stays null, so nothing is written here.
			if(response != null)
				{
				Serializer.SerializeFrame(response, pc.Output);
				TraceIO("M4096-12: <---- STATUS  " + pc.Output.Length.ToString("D6"), response.ToDebugString());
				QueueEvent(new WriteStartEvent(pc));
				}
			}

		/// <summary>
		/// Runs as the query task's continuation; a faulted task becomes a result carrying the
		/// exception. With a null result, no write and no further read are queued for this client.
		/// </summary>
		void TransactComplete(PipeContext pc, Task<MIResult> t)
			{
		Exception exc = t.Exception;
		MIResult result;

			if(exc != null)
				{
				result = CreateResult().WithException(exc);
				}
			else
				{
				result = t.Result;
				}

			if(result != null)
				{
				QueuePipeWrite(pc, result);
				}
			else
				{
				Warning("E4861-02: @TransactComplete: missing result.");
				}
			}

		void QueuePipeWrite(PipeContext pc, MIResult result)
			{
			// The output stream is empty here because TransactionCompleted cleared it after the
			// previous write.
			Serializer.SerializeFrame(result, pc.Output);
			TraceIO("M4096-11: <---- RESULT " + pc.Output.Length.ToString("D6"), result.ToDebugString());
			QueueEvent(new WriteStartEvent(pc));
			}


		/// <summary>
		/// Owns one client's pipe plus its input and output buffers, and disposes all three
		/// together.
		/// </summary>
		protected class PipeContext : IDisposable
			{
			public NamedPipeServerStream Pipe { get; }
			public MemoryStream Input { get; }
			public MemoryStream Output { get; }

			public PipeContext(NamedPipeServerStream pipe)
				{
				Pipe = pipe ?? throw new ArgumentNullException(nameof(pipe));
				Input = new MemoryStream();
				Output = new MemoryStream();
				}

			public void Dispose()
				{
				Pipe.Dispose();
				Input.Dispose();
				Output.Dispose();
				GC.SuppressFinalize(this);
				}

			public void TransactionCompleted()
				{
				// Truncating also moves the position back. For example, input at length 300,
				// position 300 becomes 0 and 0, so the next frame is read from the start.
				Input.SetLength(0);
				Output.SetLength(0);
				}
			}
		}
	}
