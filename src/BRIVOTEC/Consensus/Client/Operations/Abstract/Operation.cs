/*
 * Base class for client consensus operations, run as a state machine that incoming messages drive
 * through Transact. States go from Initial to a working state chosen by subclasses, then to
 * Succeeded or Failed (both Complete), and Dispose moves the operation to Final. Every SetState
 * runs ExitState, assigns the state, then runs EnterState. Leaving Initial starts a performance
 * event; entering a Complete state records error keys and raises Completed; entering Final
 * disposes the event and tells the context the operation is done. Transact holds _syncroot for the
 * whole call through a CallContext and turns per-message exceptions into Failed.
 */
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Client.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Storage.Serialization;
using BRIVOTEC.Exceptions;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Security;
using DRATAVEL.Data;
using Common;
using Common.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace BRIVOTEC.Consensus.Client.Operations.Abstract
	{
	public abstract class Operation: IDisposable
		{
		public const string LocatorContentType = "locator-4077";

		public abstract string OperationName {get;}

	// Properties ..............................................................

		internal IOperationContext Context {get;set;}

		/// <summary>
		/// Null unless the current state is Failed.
		/// </summary>
		public Exception Error => (State as Failed)?.Error;

		public bool IsCompleted	=> State is Complete;

		/// <summary>
		/// A ticket is needed only when a security context is set and no ticket has been assigned
		/// yet.
		/// </summary>
		public virtual bool IsTicketRequired => (Ticket == null) && (Security != null);
			
		protected StateBase State {get; private set;}

		protected bool WasDisposed {get; private set;}

		public bool WasStarted => !(State is Initial);

		public IClientSecurityContext Security {get;set;}

		public IContingentAccessTicket Ticket {get;set;}

		public event EventHandler Completed;

	// Fields ..................................................................

		protected readonly object _syncroot = new object();

		/// <summary>
		/// The call currently in progress. CallExit releases the lock only for the context stored
		/// here, and clears the field first.
		/// </summary>
		private CallContext _current;

		/// <summary>
		/// Created when the operation leaves Initial and disposed on Final. The null-conditional
		/// calls cover operations that never started.
		/// </summary>
		private PerformanceEvent _perfe;

		/// <summary>
		/// A per-instance number that appears in ToString and so in every log header, for example
		/// "ControlOperation(17)".
		/// </summary>
		private int _sequence;

	// Construction and destruction ............................................

		public Operation()
			{
			_sequence	= ObjectNumberFactory.GetNextID();
			State		= new Initial();
			}

	// Properties ..............................................................

		protected virtual bool			ShowVerbose		=> ClassTrace.IsTraceEnabled(typeof(ConsensusOperationVerboseTraceFlag));

		protected virtual bool			ShowState		=> ClassTrace.IsTraceEnabled(typeof(ConsensusOperationStateTraceFlag));

		protected virtual bool			ShowCall		=> ClassTrace.IsTraceEnabled(typeof(ConsensusOperationCallTraceFlag));

		/// <summary>
		/// Warnings are also shown whenever verbose tracing is on.
		/// </summary>
		protected virtual bool			ShowWarnings	=> ShowVerbose || ClassTrace.IsTraceEnabled(typeof(ConsensusOperationWarningsTraceFlag));
		
		protected virtual bool			ShowIO			=> ClassTrace.IsTraceEnabled(typeof(ConsensusOperationIOTraceFlag));

		public override string			ToString()		=> GetType().Name + "(" + _sequence.ToString() + ")";

	// Diagnostics .............................................................

		protected void Trace(bool condition,LogSeverity severity,string message,params object[] data)
			{
			if (condition)
				{
				Log.Create(severity).WithHeader("[{0,-30}] {1}",this,message).WithData(data).Submit();
				}
			}

		protected void Trace(bool condition,string message,params object[] data)
			{
			if (condition)
				{
				Trace(true,LogSeverity.Information,message,data);
				}
			}

		protected void TraceCall(string message)
			{
			if (ShowCall)
				{
				Log.Create(LogSeverity.Debug).WithHeader("[{0,-30}] {1}",this,message).Submit();
				}
			}

		protected void TraceIO(bool condition,string tag,Message message)
			{
			if (condition)
				{
				// Inbound messages are tagged "))))>" in Transact and outbound ones "<((((" in
				// Send.
				Trace(condition,"M5215-04: " + tag + " [" + message + "]",message.ToDebugString());
				}
			}

		protected void Warning(bool condition,string message,params object[] data)
			{
			if (condition)
				{
				Log.Create(LogSeverity.Warning).WithHeader("[{0,-30}] {1}",this,message).WithData(data).Submit();
				}
			}

	// IDisposable interface ...................................................

		public void Dispose()
			{
			Dispose(true);
			GC.SuppressFinalize(this);
			}

		protected virtual void Dispose(bool disposing)
			{
			// Moves to Final from any state. Subclasses that override this still call it so that
			// the performance event is disposed and the context is told.
			SetState(new Final());
			}

	// State management ........................................................

		protected CallContext CallEnter(bool transact,string origin)
			{
			// The monitor stays held until the matching CallExit; because Monitor is reentrant, a
			// nested call on the same thread does not block.
			Monitor.Enter(_syncroot);
			_current	= new CallContext(this,transact);

			TraceCall("+++++ CALL from [" + origin + "] ...");

			return _current;
			}

		protected void CallExit(CallContext call)
			{
			DebugVerifier.Assert(Monitor.IsEntered(_syncroot));

			if (_current == call)
				{
				CallContext context	= _current;
				_current			= null;

				TraceCall("----- CALL");
				Monitor.Exit(_syncroot);

				// For a non-transact call, the collected messages are sent after the lock is
				// released. A transact call returns them to its caller instead.
				if (!context.IsTransact)
					foreach (Message message in context.OutgoingMessages)
						{
						Send(message);
						}
				}
			}

		protected void Send(Message message)
			{
			TraceIO(ShowIO,"<((((",message);
			Context.Send(this,message);
			}

		protected void SetState(StateBase snew)
			{
			StateBase sold = State;

			if (snew is Failed failed)
				{
				var ex = failed.Error.PruneToSignificant();
				Warning(ShowWarnings,"W4762-31: CUBE operation failed: " + ex.Message,new object[]{ex});
				}

			// ExitState still sees the old state, and State is assigned before EnterState. For
			// example, going from Initial to Working first starts the performance event, and only
			// then does a subclass's EnterState send its requests.
			ExitState(sold,snew);
			Trace(ShowState,"M4754-10: state [" + State.ToString().PadRight(30) + "] ----> [" + snew + "] ...");
			State		= snew;
			EnterState(sold,snew);
			}

		protected virtual void EnterState(StateBase sold,StateBase snew)
			{
			// Completed is raised each time a Complete state is entered, with null event
			// arguments. A failure adds two counter keys: a general one and one named after the
			// exception type.
			if (State is Complete)
				{
				if (State is Failed failed)
					{
					_perfe?.AddEventKey("CUBE.Unity.Client." + OperationName + ".Error");
					_perfe?.AddEventKey("CUBE.Unity.Client." + OperationName + ".Error." + failed.Error?.GetType()?.Name);
					}

				TriggerCompleted();
				}
			else
			if (State is Final)
				{
				_perfe?.Dispose();
				// Context may be null for an operation that was never attached, and in that case
				// nothing is reported.
				Context?.Done(this);
				}
			}

		protected virtual void ExitState(StateBase sold,StateBase snew)
			{
			if (sold is Initial)
				{
				_perfe			= new PerformanceEvent("CUBE.Unity.Client." + OperationName);
				}
			}

		private void TriggerCompleted()
			{
			Completed?.Invoke(this,null);
			}

	// Operating methods .......................................................

		public IEnumerable<Message> Transact(params Message[] messages)
			{
			List<Message> result = new List<Message>();

			// Disposing the call context runs CallExit, so the lock is released even when
			// OnTransactBefore throws.
			using (CallContext call = CallEnter(true,"Transact(" + messages.FirstOrDefault()?.ToString() + ")"))
				{
				OnTransactBefore();

				foreach (Message message in messages)
					{
					TraceIO(ShowIO,"))))>",message);

					// Each message is handled separately, so a message that throws fails the
					// operation while later messages in the same call are still passed to
					// OnTransact.
					try
						{
						OnTransact(message);
						}
					catch (Exception ex)
						{
						Warning(true,"W4077-12: CUBE operation [" + this + "] transact error: " + ex.Message,new object[]{ex});
						SetState(new Failed(ex));
						}
					}

				result.AddRange(call.OutgoingMessages ?? NoMessages);
				}


			return result;
			}

		protected virtual void OnTransactBefore()
			{
			}

		protected virtual void OnTransact(Message message)
			{
			// Service status, transmission status and failure messages each fail the operation
			// with a matching exception; any other message is only warned about as unused.
			if (message is ServiceStatusMessage status)
				{
				SetState(new Failed(new ServiceStatusException(status.StatusCode,status.ErrorMessage)));
				}
			else
			if (message is TransmissionStatusMessage reject)
				{
				SetState(new Failed(new TransmissionErrorException(reject.StatusCode,reject.ReasonText)));
				}
			else
			if (message is FailureMessage failure)
				{
				SetState(new Failed(ConvertFailureToException(failure)));
				}
			else
				{
				Warning(true,"W3950-01: message [" + message + "] was not used in state [" + State + "].");
				}
			}

		private Exception ConvertFailureToException(FailureMessage failure)
			{
			Exception ex;

			// A rejected certificate gets its own message, and every other reason includes its
			// code. The reason text is then parsed into the resulting exception.
			switch (failure.ReasonCode)
				{
				case FailureReasonCode.CertificateRejected:
					{
					ex = new ContingentException("E5215-07: certificate rejected.");
					break;
					}
				default:
					{
					ex = new ContingentException("E5215-06: CUBE contingent failure (" + failure.ReasonCode.ToString() + ").");
					break;
					}
				}

			ex = ex.ParseSummaryErrorMessage(failure.ReasonText);

			return ex;
			}

		protected void SetFailed(string message)
			{
			SetFailed(new ApplicationException(message));
			}

		public void SetFailed(Exception error)
			{
			SetState(new Failed(error));
			}

		protected IContentLocator ExtractContentLocator(AttachResult attachresult)
			{
			IContentLocator result;

			try
				{
				var serializer	= new ContentLocatorSerializer();

				result			= serializer.Deserialize(attachresult.Content);
				}
			catch (Exception ex)
				{
				Warning(true,"W4077-07: CUBE storage content locator loading failed.",ex);
				result			= null;
				}

			return result;
			}

		/// <summary>
        /// Convenience.
        /// </summary>
		protected IEnumerable<IContentLocator> ExtractContentLocators(QueryMessage queryresponse)
			{
			// A null response or a null attachment list yields nothing, and attachments whose
			// locator could not be read are skipped.
			foreach (AttachResult result in queryresponse?.Attachments ?? Enumerable.Empty<AttachResult>())
				{
				IContentLocator locator = ExtractContentLocator(result);

				if (locator != null)
					yield return locator;
				}
			}

	// Nested types ............................................................

		protected abstract class StateBase
			{
			public override string			ToString()		=> GetType().Name;
			}

		/// <summary>
		/// IsCompleted is true for Succeeded, Failed and any subclass of them, such as
		/// QueryCompleted.
		/// </summary>
		protected abstract class Complete: StateBase
			{
			protected Complete()
				{
				}
			}

		protected class Initial: StateBase
			{
			public Initial()
				{
				}
			}

		protected class Succeeded: Complete
			{
			public Succeeded()
				{
				}
			}

		protected class Failed: Complete
			{
			public Failed(string message)
				{
				Error = new ApplicationException(message);
				}

			public Failed(Exception error)
				{
				Error = error;
				}

			public Exception		Error {get;}
			}

		/// <summary>
		/// Final does not derive from Complete, so after Dispose IsCompleted is false and Error is
		/// null even if the operation had succeeded or failed.
		/// </summary>
		protected class Final: StateBase
			{
			public Final()
				{
				}
			}

		/// <summary>
		/// Ties one call's outgoing messages to the held lock, and disposing it runs CallExit on
		/// the owning operation.
		/// </summary>
		protected class CallContext: IDisposable
			{
			public CallContext(Operation operation,bool transact)
				{
				Operation			= operation;
				OutgoingMessages	= new List<Message>();
				IsTransact			= transact;
				}

			public bool	IsTransact		{get;}

			public Operation Operation {get;}

			public List<Message> OutgoingMessages {get;}

			public void Dispose()
				{
				Operation.CallExit(this);
				}
			}

		protected static readonly IReadOnlyList<Message> NoMessages = new List<Message>();
		}
	}
