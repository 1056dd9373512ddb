/*
 * Talks to one remote process over a local named pipe and drives the connection and each query
 * through an event-driven state machine. Start moves Initial or Failed to Starting, which opens
 * the pipe asynchronously. A successful connect enters Connecting, which sends a status request
 * frame and waits for an MIStatus reply before entering Connected. An accepted query moves to
 * Writing, which serializes its parameters into one frame and writes it. Write completion enters
 * Reading, which reads 4096-byte chunks into a shared buffer until the serializer sees a full
 * frame, then passes the result on and returns to Connected. Each I/O callback comes back as a
 * queued event, and queued errors move the proxy to Failed, from which the base class retries on
 * ticks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Common;
using Common.Stateful;
using IXRENIX.Data;
using MIF.Data;
using MIF.Serialization;
using LogSeverity = Common.LogSeverity;
using WaitableEvent = Common.WaitableEvent;
using System.Linq;
using MIF.Diagnostics;
using IXRENIX.Abstract;
using MIF;

namespace IXRENIX.Monitor
{
	public class MINamedPipeProxy : MIProxy
	{
		private NamedPipeClientStream _pipe;
		/// <summary>
		/// Collects bytes across reads until one whole frame is present; emptied on each new
		/// connection and after each frame is deserialized.
		/// </summary>
		private readonly MemoryStream _readbuffer;
		/// <summary>
		/// Pending write and read handles; a non-null value means an operation is outstanding,
		/// which keeps a second write or read from starting.
		/// </summary>
		private IAsyncResult _writear = null;
		private IAsyncResult _readar = null;
		/// <summary>
		/// Set on entering Failed and cleared on reaching Connected; ProcessError uses it to skip
		/// the base error report while Connecting after an earlier failure.
		/// </summary>
		private bool _connerror = false;

		public int PID { get; }

		public String PipeName { get; }

		protected NamedPipeClientStream Pipe => _pipe;

		public Exception Error => (State as Failed)?.Error;

		public MIStatus RemoteStatus { get; private set; }

		internal MISerializer Serializer { get; private set; }

		internal DateTime StartTime { get; private set; }

		public Process Process { get; }

		public event EventHandler StateChanged;

		public MINamedPipeProxy(int pid, String pipename, Process process)
		{
			PID = pid;
			PipeName = pipename;
			Serializer = new MISerializer();
			Process = process;
			_readbuffer = new MemoryStream();

			AddHandler<ConnectEvent>(ProcessConnect);
			AddHandler<WriteBeginEvent>(ProcessWriteBegin);
			AddHandler<WriteCompleteEvent>(ProcessWriteComplete);
			AddHandler<ReadBeginEvent>(ProcessReadBegin);
			AddHandler<ReadCompleteEvent>(ProcessReadComplete);
			AddHandler<ReadEndEvent>(ProcessReadEnd);
		}

		public override string ToString()
		{
			return "MINPP(" + PipeName + ")";
		}

		protected override bool ShowState => ClassTrace.IsTraceEnabled(typeof(MIProxyStateTraceFlag));

		protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(MIProxyEventsTraceFlag));

		protected bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(MIProxyWarningsTraceFlag));

		protected override void OnStateChanged(StatefulObject.StateBase sold, StatefulObject.StateBase snew)
		{
			base.OnStateChanged(sold, snew);

			// Entering a state starts its I/O step: Starting connects, Connecting sends the status
			// request, Writing sends the query and Reading begins reading.
			if (snew is Starting)
			{
				PipeConnect();
			}
			else if (State is Connecting)
			{
				SendStatusRequest();
			}
			else if (State is Connected)
			{
				StartTime = DateTime.UtcNow;
				_connerror = false;
			}
			else if (State is Writing w)
			{
				SendRequest(w.Trigger);
			}
			else if (State is Reading r)
			{
				QueueEvent(new ReadBeginEvent());
			}
			else if (State is Failed f)
			{
				_connerror = true;
			}

			// Raised after every transition, with null event args.
			StateChanged?.Invoke(this, null);
		}

		private void SendRequest(QueryEvent e)
		{
			try
			{
				MemoryStream stream;

				// The stream is disposed before ToArray, which MemoryStream still allows, so the
				// frame bytes are copied out after serialization.
				using (stream = new MemoryStream())
				{
					Serializer.SerializeFrame(e.Parameters, stream);
				}

				QueueEvent(new WriteBeginEvent(stream.ToArray()));
			}
			catch (Exception ex)
			{
				QueueEvent(new ErrorEvent(ex));
			}
		}

		private void SendStatusRequest()
		{
			try
			{
				MIStatus request = CreateStatusRequest();

				MemoryStream stream;

				using (stream = new MemoryStream())
				{
					new MISerializer().SerializeFrame(request, stream);

					QueueEvent(new WriteBeginEvent(stream.ToArray()));
				}
			}
			catch (Exception ex)
			{
				QueueEvent(new ErrorEvent(ex));
			}
		}

		private MIStatus CreateStatusRequest()
		{
			MIStatus request = new MIStatus();
			request.Flags = MIStatusFlags.MonitorRequest;
			// Carries this monitor's own process id, not the target PID.
			request.ProcessID = Process.GetCurrentProcess().Id;

			return request;
		}

		private void PipeConnect()
		{
			try
			{
				NamedPipeClientStream pipe = new NamedPipeClientStream(".", this.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);

				// Gives the connect 500 ms. The continuation runs on success or failure and hands
				// the pipe and any exception back through a ConnectEvent.
				Task connecttask = pipe.ConnectAsync(500);

				connecttask.ContinueWith(t =>
				{
					return QueueEvent(new ConnectEvent(pipe, t.Exception));
				});
			}
			catch (Exception ex)
			{
				// Errors raised while creating the pipe or starting the connect are only logged as
				// warnings, with no state change.
				Warning("##### " + ex.Message);
			}
		}

		private void ProcessConnect(ConnectEvent e)
		{
			// Connect results that arrive in any other state are ignored.
			if (State is Starting)
			{
				if (e.Pipe.IsConnected)
				{
					// Any pipe from a previous connection is disposed, and leftover partial-read
					// bytes are dropped before the handshake starts.
					_pipe?.Dispose();
					_pipe = e.Pipe;
					_readbuffer.SetLength(0);
					SetState(new Connecting());
				}
				else
				{
					// The task's AggregateException is unwrapped when it holds exactly one inner
					// exception, so a connect timeout shows up as TimeoutException.
					Exception error = NormalizeError(e.Error);

					// A timeout fails without a warning; both branches enter Failed, so the base
					// tick retry applies.
					if (error is TimeoutException)
					{
						// ignore timeouts.
						SetState(new Failed(error));
					}
					else
					{
						Warning(ShowWarnings, "E4093-07: MI/NPP proxy " + PipeName.Quote() + " failed [" + error.GetType().Name + "] in state [" + State + "]:", error.ToSummaryString());

						SetState(new Failed(error));
					}
				}
			}
		}

		protected override void ProcessStart(StartEvent e)
		{
			if(State is StatefulObject.Initial || State is Failed)
			{
				SetState(new Starting());
			}
		}

		private void ProcessWriteBegin(WriteBeginEvent e)
		{
			try
			{
				// Only one write may be outstanding at a time.
				Assert(_writear == null);

				_writear = Pipe.BeginWrite(e.Content, 0, e.Content.Length, ar => QueueEvent(new WriteCompleteEvent(ar)), null);
			}
			catch (Exception ex)
			{
				QueueEvent(new ErrorEvent(ex));
			}
		}

		private void ProcessWriteComplete(WriteCompleteEvent e)
		{
			try
			{
				Assert(e.AR == _writear);

				_writear = null;
				Pipe.EndWrite(e.AR);

				// Besides query writes made in Writing, the status request written while
				// Connecting lands here; it starts reading without a state change.
				if (State is Writing w)
				{
					SetState(new Reading(w));
				}
				else
				{
					QueueEvent(new ReadBeginEvent());
				}
			}
			catch (Exception ex)
			{
				QueueEvent(new ErrorEvent(ex));
			}
		}

		private void ProcessReadBegin(ReadBeginEvent e)
		{
			try
			{
				// A begin request that arrives while a read is pending is ignored.
				if(_readar == null)
				{
					// The buffer travels as the async state, so ProcessReadComplete can copy out
					// exactly the bytes read.
					byte[] buffer = new byte[4096];

					_readar = Pipe.BeginRead(buffer, 0, buffer.Length, ar => QueueEvent(new ReadCompleteEvent(ar)), buffer);
				}
			}
			catch (Exception ex)
			{
				QueueEvent(new ErrorEvent(ex));
			}
		}

		private void ProcessReadComplete(ReadCompleteEvent e)
		{
			int read;
			byte[] buffer = e.AR.AsyncState as byte[];

			try
			{
				_readar = null;
				read = Pipe.EndRead(e.AR);

				// Seeking to the end makes each chunk land after the earlier ones, wherever the
				// position was left.
				_readbuffer.Position = _readbuffer.Length;
				_readbuffer.Write(buffer, 0, read);

				// Example: if a 6000-byte frame arrives as 4096 and then 1904 bytes, the first
				// chunk leaves the frame incomplete with read positive, so another read is queued;
				// after the second chunk the frame is complete and a ReadEndEvent follows.
				if (IsReadMessageComplete())
				{
					QueueEvent(new ReadEndEvent());
				}
				else if (0 < read)
				{
					QueueEvent(new ReadBeginEvent());
				}
				else
				{
					// Zero bytes with an incomplete frame means the pipe reached end of stream;
					// the error moves the proxy to Failed.
					throw new Exception("E4096-01: MI proxy pipe closed.");
				}
			}
			catch (Exception ex)
			{
				QueueEvent(new ErrorEvent(ex));
			}
		}


		private void ProcessReadEnd(ReadEndEvent e)
		{
			try
			{
				_readbuffer.Position = 0;
				Object result = new MISerializer().DeserializeFrame(_readbuffer);
				// Truncated after deserializing, so the next reply starts from an empty buffer.
				_readbuffer.SetLength(0);

				Trace("M4095-05: ====> [" + result.GetType().Name + "]:", ObjectDebugFormatter.ToDebugString(result));

				// In Connecting the reply must be the status handshake, and in Reading it must be
				// a query result; anything else throws and fails the proxy.
				if (State is Connecting)
				{
					if (result is MIStatus status)
					{
						RemoteStatus = status;

						SetState(new Connected());
					}
					else
					{
						throw new Exception("E4095-06: MI result [" + result + "] was unexpected in state [" + State + "].");
					}
				}
				else if (State is Reading r)
				{
					if (result is MIResult queryresult)
					{
						// Passes the result along with the query carried by the preceding Writing
						// state.
						QueryComplete(r.Previous.Trigger, queryresult);
					}
					else
					{
						throw new Exception("E4095-09: MI result [" + result + "] was unexpected in state [" + State + "].");
					}

					SetState(new Connected());
				}
				else
				{
					throw new Exception("E4095-07: MI result [" + result + "] was unexpected in state [" + State + "].");
				}
			}
			catch (Exception ex)
			{
				QueueEvent(new ErrorEvent(ex));
			}
		}

		protected override void ProcessError(ErrorEvent e)
		{


			// An error while Connecting after an earlier failure skips the base handler, but the
			// proxy still moves to Failed below.
			if(State is Connecting && _connerror)
			{
				// failed in negotiating state. Don't report event.
			}
			else
			{
				base.ProcessError(e);
			}

			// Errors that arrive once already Failed keep the first error and are reported as
			// unhandled.
			if(!(State is Failed))
			{
				SetState(new Failed(e.Error));
			}
			else
			{
				this.ReportUnhandledEvent(e);
			}
		}

		protected override bool QueryStart(QueryEvent e)
		{
			bool success = false;

			// Only the plain Connected state accepts a query. Writing and Reading are
			// ConnectedState too but are refused here, so MIProxy completes the query with an
			// error.
			if (State is Connected)
			{
				SetState(new Writing(e));

				success = true;
			}
			else
			{
				Warning("W4125-12: event [" + e + "] not allowed in state [" + State + "].");
			}

			return success;
		}

		public void Start()
		{
			QueueEvent(new StartEvent());
		}

		private bool IsReadMessageComplete()
		{
			return Serializer.IsFrameComplete(_readbuffer);
		}

		private Exception NormalizeError(Exception error)
		{
			if (error is AggregateException ae)
			{
				// An aggregate with several inner exceptions is returned unchanged.
				if (1 == ae.InnerExceptions.Count)
				{
					error = ae.InnerExceptions[0];
				}
			}

			return error;
		}

		protected class Starting : StatefulObject.StateBase
		{
			public Starting()
			{
			}
		}

		protected class Connecting : StatefulObject.StateBase
		{
			public Connecting()
			{
			}
		}

		/// <summary>
		/// Writing and Reading also derive from ConnectedState, so IsConnected stays true during a
		/// query exchange.
		/// </summary>
		protected class Connected : ConnectedState
		{
		}

		protected class Writing : ConnectedState
		{
			public readonly QueryEvent Trigger;

			public Writing(QueryEvent e)
			{
				Trigger = e;
			}
		}

		protected class Reading : ConnectedState
		{
			/// <summary>
			/// Keeps the Writing state, so the query it carried can still be reached when the reply
			/// is read.
			/// </summary>
			public readonly Writing Previous;

			public Reading(Writing writing)
			{
				Previous = writing;
			}
		}

		protected class ConnectEvent : EventBase
		{
			public NamedPipeClientStream Pipe { get; }
			 
			public Exception Error { get; }

			public ConnectEvent(NamedPipeClientStream pipe, Exception error)
			{
				this.Pipe = pipe;
				this.Error = error;
			}
		}

		protected class WriteBeginEvent : EventBase
		{
			public byte[] Content;

			public WriteBeginEvent(byte[] content)
			{
				Content = content;
			}
		}

		protected class WriteCompleteEvent : EventBase
		{
			public IAsyncResult AR { get; }

			public WriteCompleteEvent(IAsyncResult ar)
			{
				AR = ar;
			}
		}


		protected class ReadBeginEvent : EventBase
		{
			public ReadBeginEvent()
			{
			}
		}

		protected class ReadCompleteEvent : EventBase
		{
			public readonly IAsyncResult AR;

			public ReadCompleteEvent(IAsyncResult ar)
			{
				AR = ar;
			}
		}

		protected class ReadEndEvent : EventBase
		{
			public ReadEndEvent()
			{
			}
		}
	}

}
