/*
 * Drives one network connection as an event-driven state machine: public calls and adapter
 * notifications only queue events, and the handlers registered in the constructor move the
 * connector through Initial, Connecting, Ready, the Terminating states and Final. While
 * Connecting, link-status frames exchange local adapter data, routing rules and routing acks, and
 * Ready is entered once outgoing rules are acknowledged and the remote's last routing batch has
 * arrived. Messages from Dispatch wait in a FIFO send queue and are written into outgoing logical
 * channels as frames, while received frames are split by FrameReceiveWork into control elements
 * and channel data. Outbound connectors restart on adapter ticks after a failure or close, and
 * Final is reached only after a dispose request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Buffering;
using Common.Logging;
using Common.Statistics;
using Common.Stateful;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Diagnostics;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Network.Routing;
using StateEvent = Common.Stateful.StatefulObject.EventBase;
using StateInitial = Common.Stateful.StatefulObject.Initial;
using StateFinal = Common.Stateful.StatefulObject.Final;
using StateBase = Common.Stateful.StatefulObject.StateBase;

namespace BRIVOTEC.Network.Sockets.Abstract
{
	/// <summary>
	/// Common state machine that operates on one network connection.
	/// 
	///		This object is most often connected to a network socket,
	///		but is not coupled with socket-specific functionality, and
	///		so can be used on other network infrastructures.
	/// 
	/// Messages are sent between network peers in-line with control frames
	/// to ensure the the messages are delivered in congruence with network routing.
	/// </summary>
	internal abstract class Connector : StatefulObject, IChannelContext, IConnector
	{
		/// <summary>
		/// Groups the setup states, so IsIOEnabled treats Connecting like Ready.
		/// </summary>
		protected abstract class Installing : StateBase;
		/// <summary>
		/// Base of Closing and Failed; TimeEntered is taken when the state object is created and
		/// drives the retry delay in ProcessTick.
		/// </summary>
		protected abstract class Terminating : StateBase
		{
			public DateTime TimeEntered {get;}
			public Terminating() {TimeEntered = DateTime.UtcNow;}
		}
		/// <summary>
		/// SetupTriggered makes OnEnterState queue a single SetupTriggerEvent per Connecting
		/// instance; WasFailedBefore is true only when ProcessStart created it as a restart from a
		/// Terminating state.
		/// </summary>
		protected class Connecting : Installing
		{
			public bool SetupTriggered;
			public readonly bool WasFailedBefore;

			public Connecting(bool wasfailed)
			{
				WasFailedBefore = wasfailed;
			}
		}
		protected class Ready : StateBase;
		protected class Closing : Terminating;
		protected class Failed : Terminating
		{
			public Exception Error {get;}
			public Failed(Exception error) {Error = error;}
			public override string ToString() => $"{base.ToString()}({Error?.GetType()?.Name?.TrimSuffix("Exception")})";
		}
		private class StartEvent : StateEvent;
		private class SetupTriggerEvent : StateEvent;
		private class SetupCompletedEvent : StateEvent;
		/// <summary>
		/// Carries the remote adapter data out of a received frame to AdapterDataAccept, which runs
		/// only while Connecting.
		/// </summary>
		protected class AdapterDataEvent : StateEvent
		{
			public AdapterData AD {get;}
			public AdapterDataEvent(AdapterData ad) {AD = ad;}
		}
		private class BindTriggerEvent : StateEvent;
		private class LinkStatusScheduleEvent : StateEvent;
		protected class RoutingChangeEvent : StateEvent;
		protected class RoutingFlushToRemoteEvent : StateEvent;
		/// <summary>
		/// More is copied from the received RoutingData; true means the remote still has routing
		/// rules to send.
		/// </summary>
		protected class RoutingNetworkDataEvent : StateEvent
		{
			public readonly bool More;
			public RoutingNetworkDataEvent(bool more) {More = more;}
		}
		protected abstract class ChannelEvent : StateEvent
		{
			public LogicalChannel Channel {get;}
			protected ChannelEvent(LogicalChannel channel) {Channel = channel;}
		}
		protected class ChannelBufferAvailableEvent : StateEvent
		{
			public IncomingLogicalChannel Channel {get;}
			public ChannelBufferAvailableEvent(IncomingLogicalChannel channel) {Channel = channel;}
		}
		/// <summary>
		/// Serves as both the queued send event and the channel's send context; Channel is assigned
		/// on the first write attempt, StartSent records that the Start frame carrying Message went
		/// out, and the task returned by Dispatch completes when MessageReceiveFinal calls
		/// Complete.
		/// </summary>
		protected class MessageSendEvent : WaitableEventTaskBase<int>, IMessageSendContext
		{
			public RelayMessage Message {get;}
			public OutgoingLogicalChannel Channel {get; set;}
			public bool StartSent {get; set;}
			public MessageSendEvent(RelayMessage message) {Message = message;}
		}
		protected class MessageReceiveEvent : StateEvent
		{
			public RelayMessage Message {get;}
			public MessageReceiveEvent(RelayMessage relay) {Message = relay;}
		}
		protected class MessageAckEvent : StateEvent
		{
			public LogicalChannel Channel {get;}
			public MessageAckEvent(LogicalChannel channel) {Channel = channel;}
		}
		protected class TickEvent : StateEvent;
		protected class CloseEvent : StateEvent;
		protected class ErrorEvent : StateEvent
		{
			public Exception Error {get;}
			public ErrorEvent(Exception error) {Error = error.PruneToSignificant();}
		}
		/// <summary>
		/// Waited on by Dispose; completed at the end of ProcessDispose, or parked in
		/// _disposewaiters until OnEnterFinal.
		/// </summary>
		protected class DisposeEvent : WaitableEventBase;

		#pragma warning disable IDE1006 // 'RQ_' naming prefix
		protected abstract class TransferEvent : StateBase
		{
			public readonly IAsyncResult AR;
			public TransferEvent(IAsyncResult ar) {AR = ar;}
		}
		public INetworkAdapter Adapter {get;}
		protected BufferPool BP => BufferPool.Instance;
		protected virtual bool CanEnterFinal => true;
		protected virtual bool CanRestart => !IsInbound;
		protected ChannelMap Channels {get;}
		/// <summary>
		/// Seconds an outbound connector stays in a Terminating state before ProcessTick queues a
		/// restart.
		/// </summary>
		protected int ConnectRetryTimeout => 5;
		public Exception Error => (State as Failed)?.Error;
		protected AdapterData LocalAdapterData {get; private set;}
		public virtual NetworkAddress LocalAddress => Adapter.LocalAddress;
		public virtual bool IsConnected => State is Ready;
		/// <summary>
		/// Inbound connectors count as closed as soon as they terminate, since CanRestart is false
		/// for them by default; outbound ones only once Final.
		/// </summary>
		public virtual bool IsClosed => (IsInbound && State is Terminating) || State is StateFinal;
		public virtual bool IsFailed => State is Failed;
		public virtual bool IsIOEnabled => State is Installing || State is Ready;
		public AdapterData RemoteAdapterData {get; private set;}
		public virtual NetworkAddress RemoteAddress => RemoteAdapterData?.AdapterAddress;
		public abstract object LocalEP {get;}
		public abstract bool IsInbound {get;}
		public abstract object RemoteEP {get;}
		protected abstract void FrameSendWork(FrameHeader frame);
		/// <summary>
		/// RQ_OUT holds rules pulled from the adapter for sending to the remote; RQ_IN holds rules
		/// received from the remote until they are pushed into the adapter.
		/// </summary>
		private readonly RoutingReplicationQueue RQ_OUT;
		private readonly RoutingReplicationQueue RQ_IN;
		/// <summary>
		/// Only the head entry is written to; it stays there until MessageSendData reports it
		/// written.
		/// </summary>
		private readonly Queue<MessageSendEvent> _sendqueue;
		private readonly WaitableEventQueue<DisposeEvent> _disposewaiters;
		/// <summary>
		/// Subscription changes are serialised by _notificationlock; OnStateChanged invokes the
		/// delegate without taking the lock.
		/// </summary>
		private EventHandler _statechanged;
		public event EventHandler StateChanged
		{
			add {lock (_notificationlock) {_statechanged += value;}}
			remove {lock (_notificationlock) {_statechanged -= value;}}
		}
		private DateTime _lastconnected, _lastclosed;
		/// <summary>
		/// Limits the unavailable error to once per outage; OnEnterReady clears it and traces
		/// recovery.
		/// </summary>
		private bool _wasunavailable;
		/// <summary>
		/// Incremented each time Connecting is left for Failed and reset in Ready, so ProcessError
		/// logs the detailed error only for the first failed attempt.
		/// </summary>
		private int _attemptcounter;
		private object _notificationlock = new object();
		/// <summary>
		/// Shared across instances; each constructor takes the next value with
		/// Interlocked.Increment for _sequence, which ToString appends.
		/// </summary>
		private static int _sequenceseed;
		protected readonly int _sequence;
		/// <summary>
		/// Set when the remote's routing data arrives with More false during Connecting; one of the
		/// conditions TryConcludeSetup checks, cleared by OnResetOutgoing.
		/// </summary>
		private bool _setuprtfin;
		/// <summary>
		/// Final is entered only after this is set, through ProcessDispose.
		/// </summary>
		private bool _wasdisposed;
		/// <summary>
		/// Coalesces link-status requests: only the call that raises it from 0 to 1 queues an
		/// event, and the handler resets it before sending. Three calls before the handler runs
		/// leave it at 3 with one event queued, giving one frame.
		/// </summary>
		private int _linkstatusrequestcounter;

		/// <summary>
		/// A null adapter throws before any queue is built; the Tick and RoutingChange
		/// subscriptions made here are removed in OnEnterFinal.
		/// </summary>
		public Connector(INetworkAdapter adapter)
		{
			_sequence = Interlocked.Increment(ref _sequenceseed);
			Adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
			Channels = new ChannelMap(this);
			Channels.DebugTag = adapter.LocalAddress.ToString();
			RQ_OUT = new RoutingReplicationQueue();
			RQ_IN = new RoutingReplicationQueue();
			_sendqueue = new Queue<MessageSendEvent>();
			_disposewaiters = new WaitableEventQueue<DisposeEvent>();

			AddHandler<StartEvent>(ProcessStart);
			AddHandler<SetupTriggerEvent>(ProcessSetupTrigger);
			AddHandler<SetupCompletedEvent>(ProcessSetupCompleted);
			AddHandler<AdapterDataEvent>(ProcessAdapterData);
			AddHandler<BindTriggerEvent>(ProcessBindTrigger);
			AddHandler<LinkStatusScheduleEvent>(ProcessLinkStatusSchedule);
			AddHandler<ChannelBufferAvailableEvent> (ProcessChannelBufferAvailable);
			AddHandler<RoutingChangeEvent> (ProcessRoutingChange);
			AddHandler<RoutingFlushToRemoteEvent> (ProcessRoutingFlushToRemote);
			AddHandler<RoutingNetworkDataEvent> (ProcessRoutingNetworkData);
			AddHandler<MessageSendEvent> (ProcessMessageSend);
			AddHandler<MessageReceiveEvent> (ProcessMessageReceive);
			AddHandler<DisposeEvent> (ProcessDispose);
			AddHandler<CloseEvent>(ProcessClose);
			AddHandler<ErrorEvent>(ProcessError);
			AddHandler<TickEvent>(ProcessTick);
			Adapter.RoutingChange += RoutingChangeNotification;
			Adapter.Tick += AdapterTickNotification;
		}
		protected virtual bool Verbose => ClassTrace.IsTraceEnabled(typeof(ConnectorVerboseTraceFlag));
		protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(ConnectorEventsTraceFlag));
		protected override bool ShowState => ClassTrace.IsTraceEnabled(typeof(ConnectorStateTraceFlag));
		protected bool ShowFrames => ((Adapter as INetworkAdapterDiagnostics)?.ShowConnectorFrames ?? false) || ClassTrace.IsTraceEnabled(typeof(ConnectorFrameTraceFlag));
		protected bool ShowRouting => ClassTrace.IsTraceEnabled(typeof(ConnectorRoutingTraceFlag));
		protected virtual bool ShowWarnings => Verbose || ClassTrace.IsTraceEnabled(typeof(ConnectorWarningTraceFlags));
		public override string ToString() => $"{base.ToString()}({_sequence})";
		protected void Warning(string message, params object[] data) {Log.CreateWarning().WithHeader(message).WithData(data).Submit();}
		/// <summary>
		/// Tick events are left out of event tracing.
		/// </summary>
		protected override bool ShouldShowEvent(object e) {return !(e is TickEvent);}
		/// <summary>
		/// Start, Dispatch and Stop only queue events; all state changes happen in the handlers.
		/// </summary>
		public void Start() => QueueEvent(new StartEvent());
		/// <summary>
		/// Cast to RelayMessage happens before queuing, so any other Message type throws here.
		/// </summary>
		public Task Dispatch(Message message) => QueueEvent(new MessageSendEvent((RelayMessage)message)).Task;
		public void Stop() => QueueEvent(new CloseEvent());

#region Implementation of StatefulObject
		protected override void OnStateChanged(StatefulObject.StateBase sold, StatefulObject.StateBase snew)
		{
			base.OnStateChanged(sold, snew);
			_statechanged?.Invoke(this, null);
		}
		/// <summary>
		/// Failed is matched before Terminating because it derives from it; both paths end up
		/// queuing a CloseEvent.
		/// </summary>
		protected override void OnEnterState(StatefulObject.StateBase snew)
		{
			base.OnEnterState(snew);
			switch (snew)
			{
				case Connecting c:
					if (!c.SetupTriggered)
					{
						c.SetupTriggered = true;
						QueueEvent(new SetupTriggerEvent());
					}
					break;
				case Ready:
					OnEnterReady();
					break;
				case Failed:
					OnEnterTerminating();
					break;
				case Terminating:
					OnEnterTerminating();
					break;
				case StateFinal:
					OnEnterFinal();
					break;
			}
		}
		/// <summary>
		/// A failed attempt is counted only when Connecting is left for Failed, not for Ready or
		/// Closing.
		/// </summary>
		protected override void OnExitState(StatefulObject.StateBase sold)
		{
			base.OnExitState(sold);
			switch (sold)
			{
				case Connecting:
					if (State is Failed)
						_attemptcounter++;
					break;
				case Ready:
					OnExitReady();
					break;
			}
		}
#endregion

		/// <summary>
		/// Queues a RoutingChangeEvent to pull rules that appeared during setup and a
		/// BindTriggerEvent that binds this connector into the adapter with RouteInsert.
		/// </summary>
		private void OnEnterReady()
		{
			DebugVerifier.Assert(RemoteAdapterData != null);
			_attemptcounter = 0;
			_lastconnected = DateTime.UtcNow;
			_lastclosed = default(DateTime);
			if (_wasunavailable){
				_wasunavailable = false;
				Trace(true, LogSeverity.Highlight, $"M4055-24: connector {RemoteEP} recovered.");
				}
			Trace(Verbose, $"M5097-18: sent {RQ_OUT.TotalCount} and received {RQ_IN.TotalCount} routing rules during setup.");
			QueueEvent(new RoutingChangeEvent());
			QueueEvent(new BindTriggerEvent());
		}
		private void OnExitReady()
		{
			_lastclosed = DateTime.UtcNow;
		}
		/// <summary>
		/// The queued CloseEvent lets ProcessClose try Final from Closing; in Failed it is ignored,
		/// and ProcessError tries Final instead.
		/// </summary>
		protected virtual void OnEnterTerminating()
		{
			DebugVerifier.Assert(IsProcessing);
			QueueEvent(new CloseEvent());
		}
		/// <summary>
		/// Requires a Terminating state, a prior dispose request and CanEnterFinal, which
		/// subclasses can override to hold off Final.
		/// </summary>
		protected virtual void TryEnterFinal()
		{
			DebugVerifier.Assert(IsProcessing);
			if (State is Terminating && _wasdisposed && CanEnterFinal)
				SetState(new StateFinal());
		}
		/// <summary>
		/// Calls base.Dispose directly because this class's Dispose override would queue yet
		/// another DisposeEvent.
		/// </summary>
		protected virtual void OnEnterFinal()
		{
			//	detach interest in the adapter.
			Adapter.RoutingChange -= RoutingChangeNotification;
			Adapter.Tick -= AdapterTickNotification;

			//	complete any dispose events.
			_disposewaiters.Complete(null);
			base.Dispose(true);
		}

		/// <summary>
		/// Clears per-connection setup state so a restart sends local adapter data and routing
		/// afresh; an override returning false blocks the restart with a warning.
		/// </summary>
		protected virtual bool OnResetOutgoing()
		{
			LocalAdapterData = null;
			_setuprtfin = false;
			RQ_OUT.Reset();
			RQ_IN.Reset();
			return true;
		}

		/// <summary>
		/// Initial starts a first attempt; a Terminating state restarts only if CanRestart holds
		/// and the reset succeeds; any other state reports the event as unhandled.
		/// </summary>
		private void ProcessStart(StartEvent e)
		{
			if (State is Initial)
				SetState(new Connecting(false));
			else if (State is Terminating && CanRestart)
			{
				if (OnResetOutgoing())
					SetState(new Connecting(true));
				else
					Warning($"W4055-13: connector [{this}] could not restart in state [{State}].");
			}
			else
				ReportUnhandledEvent(e);
		}
		/// <summary>
		/// Exceptions from OnInitialize become an ErrorEvent, so setup failures take the Failed
		/// path.
		/// </summary>
		private void ProcessSetupTrigger(SetupTriggerEvent e)
		{
			try
			{
				if (State is Connecting)
					OnInitialize();
			}
			catch (Exception fault)
			{
				QueueEvent(new ErrorEvent(fault));
			}
		}
		/// <summary>
		/// Ignored outside Connecting, e.g. when an error moved the connector to Failed first.
		/// </summary>
		private void ProcessSetupCompleted(SetupCompletedEvent e)
		{
			if (State is Connecting)
				SetState(new Ready());
		}
		private void ProcessAdapterData(AdapterDataEvent e)
		{
			try
			{
				if (State is Connecting)
					AdapterDataAccept(e);
				else
					ReportUnhandledEvent(e);
			}
			catch (Exception fault)
			{
				QueueEvent(new ErrorEvent(fault));
			}
		}
		/// <summary>
		/// Bind failures are routed to the Failed path like other processing errors.
		/// </summary>
		private void ProcessBindTrigger(BindTriggerEvent e)
		{
			try
			{
				Adapter.Bind(this, BindAction.RouteInsert);
			}
			catch (Exception fault)
			{
				QueueEvent(new ErrorEvent(fault));
			}
		}
		/// <summary>
		/// The counter is reset before sending, so requests made while this frame is built queue a
		/// fresh event.
		/// </summary>
		private void ProcessLinkStatusSchedule(LinkStatusScheduleEvent e)
		{
			_linkstatusrequestcounter = 0;
			LinkStatusSend("ProcessLinkStatusSchedule");
		}
		private void ProcessRoutingChange(RoutingChangeEvent e)
		{
			if (State is Ready)
				RoutingAdapterRead();
		}
		private void ProcessRoutingFlushToRemote(RoutingFlushToRemoteEvent e)
		{
		}
		/// <summary>
		/// Pushes received rules into the adapter; with More set it asks for another link-status
		/// exchange, otherwise during Connecting it marks the remote's routing as finished and
		/// checks whether setup can end.
		/// </summary>
		private void ProcessRoutingNetworkData(RoutingNetworkDataEvent e)
		{
			RoutingAdapterWrite();
			if (e.More == true)
				LinkStatusSchedule("ProcessRoutingNetworkData");
			else if (State is Connecting)
			{
				_setuprtfin = true;
				TryConcludeSetup();
			}
		}
		/// <summary>
		/// Acks are resent only if the channel held one back while it lacked buffers.
		/// </summary>
		private void ProcessChannelBufferAvailable(ChannelBufferAvailableEvent e)
		{
			if (e.Channel.IsAckPending)
				MessageSendAck(e.Channel);
		}
		/// <summary>
		/// New sends join the tail and the flush works from the head, keeping messages in Dispatch
		/// order.
		/// </summary>
		private void ProcessMessageSend(MessageSendEvent e)
		{
			try
			{
				_sendqueue.Enqueue(e);
				MessageSendQueueFlush();
			}
			catch (Exception fault)
			{
				QueueEvent(new ErrorEvent(fault));
			}
		}
		private void ProcessMessageReceive(MessageReceiveEvent e) {Adapter.Dispatch(e.Message, this);}
		/// <summary>
		/// Only outbound connectors log; an error arriving in Failed leaves the state alone but
		/// still tries Final, which completes a dispose that came during Connecting.
		/// </summary>
		private void ProcessError(ErrorEvent e)
		{
			if (!(State is Failed))
			{
				if (IsInbound)
				{
					//	notice: the local endpoint can be disconnected and reconnected with
					//	a different remote endpoint, producing multiple incoming sockets, 
					//	naturally these will get other error codes, suppress the useless log messages
				}
				else
				{
					if (_attemptcounter == 0)
						Trace(ShowWarnings, LogSeverity.Error, $"E3924-12: CUBE network connector {RemoteEP} [{this}] attempt {_attemptcounter} error [{e.Error.GetType().Name}] in state [{State}]:", e.Error);
					if (!_wasunavailable)
					{
						Trace(ShowWarnings, LogSeverity.Error, $"E5169-01: connector {RemoteEP} unavailable.", e.Error);
						_wasunavailable = true;
					}
				}
				using (new PerformanceEvent("CUBE.Network.Connector.Error")){
					}
				SetState(new Failed(e.Error));
			}

			if (State is Terminating)
				TryEnterFinal();
		}
		/// <summary>
		/// For outbound connectors a StartEvent is queued on every tick past the retry delay until
		/// the state leaves Terminating; e.g. a failure at 10:00:00 followed by a tick at 10:00:06
		/// queues a restart.
		/// </summary>
		private void ProcessTick(TickEvent e) {
			if (State is Terminating t) {
				if (!IsInbound) {
					if (t.TimeEntered.AddSeconds(ConnectRetryTimeout) < DateTime.UtcNow) {
						QueueEvent(new StartEvent());
					}
				}
			}
		}
		/// <summary>
		/// Connecting or Ready moves to Closing, whose entry queues a second CloseEvent that lands
		/// in the Closing branch and tries Final.
		/// </summary>
		private void ProcessClose(CloseEvent e)
		{
			if (IsIOEnabled)
				SetState(new Closing());
			else if (State is Closing)
				TryEnterFinal();
			else if (State is Failed)
				return;
			else if (State is StateFinal)
				return;
			else
				ReportUnhandledEvent(e);
		}
		/// <summary>
		/// handled means the event was parked in _disposewaiters for OnEnterFinal; otherwise it is
		/// completed at the end, including after an exception. During Connecting the dispose
		/// becomes an error, which leads to Failed and then Final.
		/// </summary>
		private void ProcessDispose(DisposeEvent e)
		{
			bool handled = false;
			try
			{
				if (!_wasdisposed)
				{
					Trace(false, $"M4055-16: disposing in state [{State}] ...");
					_wasdisposed = true;
					if (State is Initial)
						SetState(new StateFinal());
					else if (State is Connecting)
						QueueEvent(new ErrorEvent(new ConnectionClosedException("E4055-15: connector disposed.")));
					else if (State is Ready)
					{
						_disposewaiters.Enqueue(e);
						QueueEvent(new CloseEvent());
						handled = true;
					}
					else if (State is Terminating)
					{
						_disposewaiters.Enqueue(e);
						TryEnterFinal();
						handled = true;
					}
					else
						ReportUnhandledEvent(e);
				}
				else if (State is StateFinal)
				{
					//	it's already done
				}
				else
				{
					//	dispose already requested, enqueue event in case it wasn't
					_disposewaiters.Enqueue(e);
					handled = true;
				}
			}
			catch (Exception fault)
			{
				Warning($"W4055-14: dispose error:\n{fault.ToSummaryString()}", fault);
			}

			if (!handled)
				e.Complete();
		}
		/// <summary>
		/// The base completes setup at once; OnEnterReady asserts RemoteAdapterData, so setup
		/// normally completes through the link exchange.
		/// </summary>
		protected virtual void OnInitialize()
		{
			QueueEvent(new SetupCompletedEvent());
		}
		/// <summary>
		/// QueueEvent may process the event before returning, so _wasdisposed is checked again;
		/// from inside event processing it only warns instead of waiting.
		/// </summary>
		protected override void Dispose(bool disposing) 
		{
			if (!_wasdisposed)
			{
				DisposeEvent e = QueueEvent(new DisposeEvent());
				if (!_wasdisposed)
				{
					//	it wasn't already disposed even after the event was processed.
					//	better make sure that when this object is disposed, that it is
					//	not from within event processing.
					if (IsProcessing)
						base.Warning(true, "W5066-32: dispose should not occur in event processing.", Log.GetStackTrace());
					else
						e.Wait();
				}
			}
		}
		/// <summary>
		/// Loads the adapter's routing into RQ_OUT; only the outbound side sends the first
		/// link-status frame.
		/// </summary>
		protected void LinkInitialize() {
			RoutingAdapterRead();
			if (!IsInbound)
				LinkStatusSchedule("LinkInitialize");
		}
		protected void LinkStatusSchedule(string tag = null) {
			if (1 == Interlocked.Increment(ref _linkstatusrequestcounter))
				QueueEvent(new LinkStatusScheduleEvent());
		}
		/// <summary>
		/// Adds, in order, local adapter data (only while Connecting and only on the first read),
		/// an ack for received routing, then a batch of pending outgoing rules.
		/// </summary>
		protected void LinkStatusSend(string tag = null)
		{
			FrameHeader frame = new FrameHeader();
			if (State is Connecting)
				frame = frame.WithControl(AdapterDataRead());
			frame = RoutingAckToFrame(frame);
			frame = RoutingDataToFrame(frame);
			FrameSend(frame);
		}
		/// <summary>
		/// SCN wins over RCN; the Start flag is passed to the incoming lookup. A frame with both
		/// numbers zero is link-only and yields null without a warning.
		/// </summary>
		protected LogicalChannel ChannelAcquire(FrameHeader frame)
		{
			LogicalChannel channel;
			if (frame.SCN != 0)
				channel = Channels.LookupIncoming(frame.SCN, (frame.Flags & FrameFlags.Start) != 0);
			else if (frame.RCN != 0)
				channel = Channels.LookupOutgoing(frame.RCN);
			else
				channel = null;

			if (channel == null && ((frame.RCN != 0) || (frame.SCN != 0)))
				Warning($"W3971-08: channel for frame [{frame}] was not found.");

			return channel;
		}
		protected void FrameReceive(FrameHeader frame)
		{
			Trace(ShowFrames, $"M4031-05: ====> frame [{frame}]{(0 < frame.ControlElements.Count ? $" with [{String.Join(", ", frame.ControlElements)}]" : null)}");
			FrameReceiveWork(frame);
		}
		protected void FrameSend(FrameHeader frame)
		{
			Trace(ShowFrames, $"M4031-04: <==== frame [{frame}]{(0 < frame.ControlElements.Count ? $" with [{String.Join(", ", frame.ControlElements)}]" : null)}");
			FrameSendWork(frame);
		}
		/// <summary>
		/// Nulling the reference after release keeps a second cleanup from releasing the same
		/// pooled buffer twice.
		/// </summary>
		protected void FrameCleanup(FrameHeader frame)
		{
			if (frame.BufferToRelease != null)
			{
				BufferPool.Instance.Release(frame.BufferToRelease);
				frame.BufferToRelease = null;
			}
		}
		/// <summary>
		/// Control elements are handled before channel data, so a RelayMessage is added to its
		/// channel before that frame's data is written; protocol errors throw to the caller.
		/// </summary>
		protected virtual void FrameReceiveWork(FrameHeader frame)
		{
			LogicalChannel channel = ChannelAcquire(frame);

			/* process link-elements */
			foreach (object element in frame.ControlElements)
			{
				if (element is AdapterData ad)
					AdapterDataReceive(ad);
				else if (element is RoutingData rd)
					RoutingDataReceive(rd);
				else if (element is RoutingAck ra)
					RoutingAckReceive(ra);
				else if (element is RelayMessage msg)
				{
					if (channel is IncomingLogicalChannel lch)
						MessageReceiveBegin(lch, msg);
					else
						throw new ProtocolErrorException("E3971-10: relay-message requires incoming channel.");
				}
				else if (element is DataAck ack)
				{
					if (channel is OutgoingLogicalChannel och)
						MessageReceiveAck(och, ack, frame);
					else
						throw new ProtocolErrorException("E3971-11: data-ack requires outgoing channel.");
				}
				else
					Warning($"W3966-02: link element [{element}] was not used.");
			}

			/* process channel data */
			if (channel is IncomingLogicalChannel imch)
				MessageReceiveData(imch, frame);
			else if (channel is OutgoingLogicalChannel omch)
			{
				if ((frame.Flags & FrameFlags.Final) != 0)
					MessageReceiveFinal(omch);
			}
		}
		/// <summary>
		/// Via records the peer it arrived from before the message is handed to the adapter through
		/// a queued MessageReceiveEvent.
		/// </summary>
		private void MessageReceiveBegin(IncomingLogicalChannel channel, RelayMessage relay)
		{
			DebugVerifier.Assert(channel != null, "E3969-02: channel required.");
			DebugVerifier.Assert(RemoteAddress != null, "E4030-01: remote-address required.");
			relay.Via = RemoteAddress;
			channel.MessageAdd(relay);
			QueueEvent(new MessageReceiveEvent(relay));
		}
		/// <summary>
		/// Always ends with MessageSendAck, which sends only when there is an ack or an unsent
		/// Final.
		/// </summary>
		private void MessageReceiveData(IncomingLogicalChannel channel, FrameHeader frame)
		{
			if (((frame.Flags & FrameFlags.Data) != 0) && (0 < frame.DataLength))
				channel.WriteData(frame.Data, frame.DataOffset, frame.DataLength);

			/* process incoming channel flags (impacts: ReadAck) (8) */
			if ((frame.Flags & FrameFlags.Final) != 0)
				channel.WriteFinal();

			MessageSendAck(channel);
		}
		/// <summary>
		/// The send context is re-queued only if the channel is not final and still has data to
		/// write.
		/// </summary>
		private void MessageReceiveAck(OutgoingLogicalChannel channel, DataAck ack, FrameHeader frame)
		{
			channel.ReadAck(ack);
			if (!channel.IsFinal)
			{
				if (channel.IsDataPending)
					QueueEvent(channel.SendContext);
			}
		}
		private void MessageReceiveFinal(OutgoingLogicalChannel channel)
		{
			//	end the transaction first, and then release the underlying resource
			channel.SendContext.Complete();
			Channels.Release(channel);
		}
		/// <summary>
		/// Stops at the first message that cannot be written, leaving it at the head so later
		/// messages cannot overtake it.
		/// </summary>
		private void MessageSendQueueFlush()
		{
			while (0 < _sendqueue.Count)
			{
				MessageSendEvent e = _sendqueue.Peek();

				if (MessageSendData(e))
					//	the entire section of data was read, don't need it anymore
					_sendqueue.Dequeue();
				else
					//	the channel ran out of buffers part-way reading.
					//	call this when buffer availability is flagged,
					//	return without dequeuing, so that it stays at the head.
					return;
			}
		}
		/// <summary>
		/// Returns true whenever the channel had a buffer, even if ReadData produced no frame; it
		/// returns false only with no buffer, in which case the unsent frame is cleaned up and
		/// StartSent stays false so the next try adds the message again.
		/// </summary>
		private bool MessageSendData(MessageSendEvent e)
		{
			//	optimisitically advance to the beginning of this message
			//	that way if the message data can fit into the frame, it is all send concurrently, exactly as the next message
			bool sent = false;
			FrameHeader frame = new FrameHeader();
			try
			{
				//	allocate a channel (if one was not already allocated)
				if (e.Channel == null) 
					e.Channel = Channels.AllocateOutgoing(e);
				if (!e.StartSent)
				{
					frame.Flags |= FrameFlags.Start;
					frame.ControlElements.Add(e.Message);
				}
				DebugVerifier.Assert(e.Channel != null);

				//	if buffers are available in the channel, write into them, and release,
				//	otherwise wait until a buffer is released
				if (0 < e.Channel.BufferAvailable)
				{
					frame.SCN = e.Channel.SCN;
					frame.RCN = e.Channel.RCN;
					//	if final was written, all buffers will be allocated
					//	if final is released, all buffers will have been processed, and all responses received
					if (e.Channel.ReadData(frame))
					{
						// Nulling frame after sending keeps the finally block from releasing a
						// buffer the sent frame still uses.
						FrameSend(frame);
						e.StartSent = true;
						frame = null;
					}
					sent = true;
				}
			}
			finally
			{
				if (frame != null)
					FrameCleanup(frame);
			}
			return sent;
		}
		/// <summary>
		/// IsClosed is set after the first Final goes out, so later calls do not send another Final
		/// for the same channel.
		/// </summary>
		private void MessageSendAck(IncomingLogicalChannel channel)
		{
			DataAck elem;
			FrameFlags flags = 0;

			DebugVerifier.Assert(!channel.IsOutgoing);
			elem = channel.WriteAck();

			/* send final buffers to let remote know not to expect any more (8) */
			flags |= (channel.IsFinal ? FrameFlags.Final : 0);

			if ((elem != null) || ((channel.IsFinal) && (!channel.IsClosed)))
			{
				FrameSend(new FrameHeader{SCN = channel.SCN, RCN = channel.RCN, Flags = flags}.WithControl(elem));
				if (channel.IsFinal)
				{
					//	(7) end the incoming channel when the outgoing channel will be ending, even before ack is received
					channel.IsClosed = true;
					Channels.Release(channel);
				}
			}
		}
		#pragma warning restore IDE1006 // 'RQ_' naming prefix
		/// <summary>
		/// The first call picks the first public binding and returns it; later calls return null.
		/// First throws when the adapter has no public bindings.
		/// </summary>
		private AdapterData AdapterDataRead()
		{
			AdapterData ad;
			if (LocalAdapterData == null)
			{
				List<AdapterData> bindings = Adapter.GetAdapterBindings(BindScope.Public).ToList();
				Trace(Verbose, $"M4056-31: found {bindings.Count} local adapter bindings:", ObjectDebugFormatter.ToDebugString(bindings));
				LocalAdapterData = bindings.First();
				ad = LocalAdapterData;
			}
			else
				ad = null;
			return ad;
		}
		/// <summary>
		/// Equal local and remote addresses mean the connection reached itself, which is treated as
		/// a failure.
		/// </summary>
		private void AdapterDataReceive(AdapterData adapterdata)
		{
			if (adapterdata.AdapterAddress == LocalAddress)
				throw new ConnectorLoopbackException("E4030-01: loopback connection fails.");
			QueueEvent(new AdapterDataEvent(adapterdata));
		}
		/// <summary>
		/// Scheduling a link-status frame here lets the reply carry this side's adapter data and
		/// routing.
		/// </summary>
		protected virtual void AdapterDataAccept(AdapterDataEvent e) {RemoteAdapterData = e.AD; LinkStatusSchedule("AdapterDataAccept");}
		#region Implementation of IChannelContext
		void IChannelContext.OnBufferAvailable(IncomingLogicalChannel channel) {QueueEvent(new ChannelBufferAvailableEvent(channel));}
		void IChannelContext.OnDataAvailable(OutgoingLogicalChannel channel) {QueueEvent(channel.SendContext);}
		#endregion
		private void RoutingChangeNotification(object sender, EventArgs e) {QueueEvent(new RoutingChangeEvent());}
		/// <summary>
		/// Data with null or empty Rules is dropped entirely, including its More flag.
		/// </summary>
		private void RoutingDataReceive(RoutingData routingdata)
		{
			if (routingdata.Rules!=null && 0<routingdata.Rules.Length)
			{
				RQ_IN.Write(routingdata);
				QueueEvent(new RoutingNetworkDataEvent(routingdata.More));
			}
		}
		/// <summary>
		/// Committing the acknowledged timestamp can clear RQ_OUT's in-transmission state, which
		/// may let setup finish.
		/// </summary>
		private void RoutingAckReceive(RoutingAck routingack)
		{
			RQ_OUT.Commit(routingack.TimestampCommited);

			//	when setup has completed, go to ready
			TryConcludeSetup();
		}
		/// <summary>
		/// Setup ends only when no outgoing rules are in transmission or pending and the remote's
		/// last batch has arrived; otherwise another link-status frame keeps the exchange going.
		/// </summary>
		private void TryConcludeSetup()
		{
			if (State is Connecting)
			{
				if (!RQ_OUT.IsInTransmission && !RQ_OUT.IsDataPending && _setuprtfin)
					QueueEvent(new SetupCompletedEvent());
				else
					LinkStatusSchedule("TryConcludeSetup");
				}
		}
		/// <summary>
		/// The ack is committed into RQ_IN as soon as it is placed in the frame.
		/// </summary>
		private FrameHeader RoutingAckToFrame(FrameHeader frame)
		{
			//	if routing is still in transmission, ack it.
			if (RQ_IN.IsInTransmission)
			{
				RoutingAck ra = new RoutingAck();
				ra.TimestampCommited = RQ_IN.First;
				frame = frame.WithControl(ra);
				RQ_IN.Commit(ra.TimestampCommited);
			}
			return frame;
		}
		/// <summary>
		/// Each frame carries at most 4 rules; with 10 pending, the first frame holds 4, and More
		/// reports whether RQ_OUT still has data pending after that read.
		/// </summary>
		private FrameHeader RoutingDataToFrame(FrameHeader frame)
		{
			if (RQ_OUT.IsDataPending)
			{
				RoutingData rd = new RoutingData();
				rd.Rules = RQ_OUT.Read(maxcount: 4).ToArray();
				rd.More = RQ_OUT.IsDataPending;
				Trace(ShowRouting, "M4032-01: RQ_OUT.Read " + rd.Rules.Length + " rules(s)");
				frame = frame.WithControl(rd);
				Trace(ShowRouting, "M3987-03: <---- RDATA (" + rd.Rules?.Length + "):", ObjectDebugFormatter.ToDebugString(rd));
			}
			return frame;
		}
		/// <summary>
		/// Nothing is written until the remote address is known; all received rules are drained at
		/// once, and a link-status frame is scheduled to acknowledge them.
		/// </summary>
		private void RoutingAdapterWrite()
		{
			if (RemoteAddress != null)
			{
				RoutingRule[] rules = RQ_IN.Read(maxcount: int.MaxValue).ToArray();

				if (Adapter is INetworkAdapterRouting iadapterl2)
				{
				Trace(rules.Length!=0 && ShowRouting, $"M4031-02: r---> write {rules.Length} rule(s) ...");
				iadapterl2.RoutingPush(RemoteAddress, rules);
				}

				LinkStatusSchedule("RoutingAdapterWrite");
				}
		}
		/// <summary>
		/// Pulls only rules after RQ_OUT.Last, the default value meaning from the start; new rules
		/// are queued and a link-status frame is scheduled to send them.
		/// </summary>
		private void RoutingAdapterRead()
		{
			if (Adapter is INetworkAdapterRouting iadapterl2)
			{
				RoutingRule[] rules = iadapterl2.RoutingPull(RQ_OUT.Last).ToArray();
				if (rules.Length!=0)
				{
				Trace(ShowRouting, $"M4031-02: <---r found {rules.Length} rule(s){(RQ_OUT.Last!=default(DateTime) ? $" after {RQ_OUT.Last:o}" : "")} ...");
				RQ_OUT.Write(rules);

				//	since there are new and routing connectors will continue to not be bound (until they get a source address)
				//	these need to be retransmitted till acknowledged or they become confirmed old
				LinkStatusSchedule("RoutingAdapterRead");
				}
				else
				Trace(ShowRouting, "M4032-06: <---r nothing.");
			}
		}
		private void AdapterTickNotification(object sender, EventArgs e) {QueueEvent(new TickEvent());}
	}
}
