namespace BRIVOTEC.Network.Logical;

using Common;
using Common.Statistics;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Logical.Processing;
using BRIVOTEC.Network.Logical.Serialization;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Security;
using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Message context is created to handle each individual transmission across the network
/// within a CUBE.NET network entity.
/// </summary>
/// <remarks>
/// A message context holds the elements of arbitrary network transmissions but not the
/// physical network connections in which the transmissions proceed.  Each physical connection
/// having one or more transmissions in progress is attached to a corresponding connector.
/// A connector may have zero or one in-progress transmissions.  Message contexts may have zero
/// or one connectors at the same time only if the NetworkAdapter has one or more idle connectors.
/// Idle connectors are always recycled when outstanding transmissions become complete or are
/// obsoleted by a NetworkAdapter-level control command.
/// </remarks>
internal class MessageContext : BRIVOTEC.Network.Abstract.IMessageContext, IDisposable
	{
	private MPState _state;
	private int _id;
	static private int _seed;


	/// <summary>
	/// The CUBE.NET adapter that is hosting this message context.
	/// </summary>
	public NetworkAdapter Adapter { get; }


	/// <summary>
	/// The connector associated with the message processing context when in the Connector state.
	/// </summary>
	/// <remarks>
	/// Connector can be null when the context is not directly bound to a connector.  Connectors
	/// allow I/O operations on the network transport level.  They are sometimes referred to as
	/// 'links', 'attachments' or circuits.
	/// </remarks>
	public IConnector Connector { get; private set; }


	/// <summary>
	/// An exception that contributed to a failed message processing context or a null reference.
	/// </summary>
	public Exception Error { get; private set; }


	/// <summary>
	/// The context state in which the processing attempt failed.
	/// </summary>
	public MPState FailedInState { get; private set; }


	/// <summary>
	/// True if the message came from a remote network.
	/// </summary>
	public bool IsFromRemote => Origin != null;


	/// <summary>
	/// True if the message must be transmitted to a remote network.
	/// </summary>
	public bool IsToRemote => Route?.Metric != 0;


	/// <summary>
	/// True if the message is relevant to authentication (create session or acknowledgment).
	/// </summary>
	public bool IsAuthentication => MessageClass.GetMessageType(this.Message).TypeID == 0x0103;


	/// <summary>
	/// True if the message does not traverse the network.
	/// </summary>
	public bool IsLocalTransmission => IsFromRemote == false && IsToRemote == false;


	/// <summary>
	/// True if the message is to be relayed from one remote network to another.
	/// </summary>
	public bool IsRelayTransmission => IsFromRemote == true && IsToRemote == true;


	/// <summary>
	/// The message instance associated with the message processing context.
	/// </summary>
	/// <remarks>
	/// The message may be a CUBE.NET serialized message instance or it may take the form of a
	/// relay message instance if it is read from a remote network connection.
	/// </remarks>
	public Message Message { get; set; }


	/// <summary>
	/// The CUBE.NET message type identifier or zero if the message is not a typed message.
	/// </summary>
	private ushort MessageTypeID => (this.Message as RelayMessage)?.Type?.TypeID ?? 0x0000;


	/// <summary>
	/// The CUBE.NET network node that is assigned to message process the transmission.
	/// </summary>
	public INetworkNode Node { get; private set; }


	/// <summary>
	/// The address of the network node that is the point of origination for the transmission.
	/// </summary>
	public NetworkAddress Origin => (Source as IConnector)?.RemoteAddress;


	/// <summary>
	/// A <i>PerformanceEvent</i> instance used to gather run-time statistics about the operation
	/// of a message processing context.
	/// </summary>
	/// <remarks>
	/// This object must be disposed when processing is complete for proper recording of time-
	/// spent intervals.
	/// </remarks>
	public PerformanceEvent Performance { get; }


	/// <summary>
	/// A logical network destination representing the location at which message processing is taking place.
	/// </summary>
	public ILogicalDestination Recipient { get; private set; }


	/// <summary>
	/// For outgoing messages, the network address to which the transmission is addressed.
	/// </summary>
	public NetworkAddress RecipientAddress => this.Message.Recipient;


	/// <summary>
	/// The routing information chosen by message processing for delivery to the recipient address.
	/// </summary>
	public ILogicalRoute Route { get; private set; }


	/// <summary>
	/// The maximum number of seconds that the message processing context will wait for a route to
	/// become available in the network routing table.
	/// </summary>
	public double RouteWaitTimeout => State == MPState.Register ? 0.5 : 3.0;


	/// <summary>
	/// A logical network destination representing the originator of the transmission.
	/// </summary>
	public ILogicalDestination Sender { get; private set; }


	/// <summary>
	/// If the message processing context is in Authentication state, it has acquired a valid CUBE.NET
	/// authentication session; otherwise it is null.
	/// </summary>
	public IAuthenticationSession Session { get; private set; }


	/// <summary>
	/// An service status value describing the successfulness of the operation.
	/// </summary>
	public ServiceStatusCode ServiceStatus { get; private set; }


	/// <summary>
	/// An arbitrary object describing the source of the transmission as it relates
	/// to the system-provided connector instance and its transport level properties.
	/// </summary>
	/// <remarks>
	/// Source can be null when the message is not directly bound to a connector.
	/// </remarks>
	public object Source { get; }


	/// <summary>
	/// The current message processing context state.
	/// </summary>
	public MPState State => _state;


	/// <summary>
	/// A polling timestamp recorded when the message processing context was created.
	/// </summary>
	public DateTime Timestamp { get; }


	/// <summary>
	/// Construct a message processing context of specified message and source.
	/// </summary>
	/// <param name="adapter">
	/// The CUBE.NET adapter that is hosting this message context.
	/// </param>
	/// <param name="message">
	/// The network message associated with the message processor.
	/// </param>
	public MessageContext(NetworkAdapter adapter, Message message, object source)
		{
		Adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
		this.Message = message ?? throw new ArgumentNullException(nameof(message));
		Performance = new PerformanceEvent("CUBE.Network.Message.Context");
		Timestamp = TimestampFactory.GetNextTimestamp();
		Source = source;
		// The shared counter is incremented atomically, so contexts created on different threads
		// still get distinct IDs for tracing.
		_id = Interlocked.Increment(ref _seed);
		}


	private bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(Diagnostics.NetworkAdapterWarningsTraceFlag));


	/// <summary>
	/// Return a string formatted for debugging purposes.
	/// </summary>
	public override string ToString() => $"MP:{_id:D4}:{(Message.IsRequest ? "Q" : "R")}:{this.Message?.ToString()}:{State}";


	private void Trace(bool condition, string message)
		{
		Trace(condition, LogSeverity.Debug, message);
		}


	private void Trace(bool condition, LogSeverity severity, string message, params object[] data)
		{
		if(condition)
			{
			Log.Create(severity)
				.WithHeader("[{0,-30}] {1}", $"{nameof(MessageContext)}({_id})", message)
				.WithData(data)
				.Submit();
			}
		}


	private void Warning(bool condition, string message, params object[] data)
		{
		Trace(condition, LogSeverity.Warning, message, data);
		}


	private void SetState(MPState snew, string? tag = null)
		{
		if(_state != snew)
			{
			_state = snew;
			}
		}


	/// <summary>
	/// Dispose of the message processing context.
	/// </summary>
	public void Dispose()
		{
		// The final state becomes part of the event key, so timings are recorded per outcome;
		// Dispose must therefore run after processing ends.
		Performance.AddEventKey($"CUBE.Network.Message.Context.{State}");
		Performance.Dispose();
		GC.SuppressFinalize(this);
		}


	/// <summary>
	/// Run processing for this message context instance.
	/// </summary>
	/// <returns>
	/// An action code o return message to the caller where the message is looped around
	/// for future processing.
	/// </returns>
	public MPAction Run()
		{
		// States with no case, such as Failed, Execute, Deliver and WaitMessage, fall through to
		// Discard.
		MPAction action = MPAction.Discard;

		switch(State)
			{
			case MPState.Initial:
				SetState(MPState.Register);
				// Initial only hands the context back for registration; the caller is expected to
				// assign Sender and Recipient, or call SetRecipientPending, while the state is
				// Register.
				action = MPAction.Register;
				break;
			case MPState.Register:
				// Sender and Recipient must be assigned by this point, because Routing reads
				// Recipient.BestRoute without a null check.
				SetState(MPState.Routing, "@Run");      // Wait for Sender and Recipient assigned.
				action = MPAction.Continue;
				break;
			case MPState.RecipientWait:
				// The state does not change here; only AssignRecipient moves RecipientWait on to
				// Routing, so until it is called every Run returns RecipientWait again.
				action = MPAction.RecipientWait;
				break;
			case MPState.Routing:
				action = Routing();
				break;
			case MPState.Authentication:
				action = Authenticate();
				break;
			case MPState.Dispatch:
				action = Dispatch();
				break;
			case MPState.TranslateIncoming:
				action = TranslateIncoming();
				break;
			case MPState.Convey:
				action = Convey();
				break;
			case MPState.Connector:
				// Connector state is only reached through AssignConnector, so Connector is set
				// whenever this action is returned.
				action = MPAction.SendToConnector;
				break;
			case MPState.Completed:
				action = MPAction.Close;
				break;
			}

		return action;
		}


	/// <summary>
	/// Assign a sender to a transmission in process.
	/// </summary>
	/// <param name="sender">
	/// The sender network destination to assign.
	/// </param>
	public void AssignSender(ILogicalDestination sender)
		{
		DebugVerifier.Assert(State == MPState.Register);
		Sender = sender;
		}


	/// <summary>
	/// Assign a recipient to a transmission in process.
	/// </summary>
	/// <param name="recipient">
	/// The recipient network destination to assign.
	/// </param>
	public void AssignRecipient(ILogicalDestination recipient)
		{
		switch(State)
			{
			case MPState.Register:
				Recipient = recipient;
				break;
			case MPState.RecipientWait:
				Recipient = recipient;
				SetState(MPState.Routing, "@AssignRecipient");
				break;
			default:
				throw new InvalidOperationException();
			}
		}


	/// <summary>
	/// Set the message processing state to RecipientWait.
	/// </summary>
	public void SetRecipientPending()
		{
		if (State == MPState.Register)
			{
			SetState(MPState.RecipientWait);
			}
		else
			{
			throw new InvalidOperationException();
			}
		}


	/// <summary>
	/// Provide a tracing and diagnosis function to indicate that the message context has failed.
	/// </summary>
	/// <param name="error">
	/// An exception that indicates the error that occurred.
	/// </param>
	/// <param name="status">
	/// A service status describing the failure if known.
	/// </param>
	public void SetFailed(Exception error, ServiceStatusCode status = ServiceStatusCode.Successful)
		{
		// Only the first failure is kept; later calls leave Error, FailedInState and ServiceStatus
		// as they were.
		if(State != MPState.Failed)
			{
			Error = error;
			FailedInState = State;

			// Successful is the default and means no status was given, so the status is derived
			// from the exception type instead.
			if(status == ServiceStatusCode.Successful)
				{
				ServiceStatus = error switch
					{
					NetworkAccessException => ServiceStatusCode.AccessDenied,
					_ => ServiceStatusCode.RequestFailed
					};
				}
			else
				{
				ServiceStatus = status;
				}

			SetState(MPState.Failed);
			Warning(ShowWarnings, $"W4051-07: CUBE.NET message context [{this}] failed [{Error?.GetType()?.Name}]: {Error?.Message}", Error);
			}
		}


	/// <summary>
	/// Provide a tracing and diagnosis function to indicate that the message context is now complete.
	/// </summary>
	public void SetCompleted()
		{
		// Failed is final; completing cannot overwrite it.
		if (State != MPState.Failed)
			{
			SetState(MPState.Completed);
			}
		}


	/// <summary>
	/// Set the message processing context to TranslateIncoming state.
	/// </summary>
	public void SetMessageReady()
		{
		// Only valid after Dispatch chose WaitMessage, and only while the route still does not
		// want the relay form.
		if (State == MPState.WaitMessage && this.Message is RelayMessage message && GetWantRelay(message) == false)
			{
			SetState(MPState.TranslateIncoming);
			}
		else
			{
			throw new InvalidOperationException($"E4045-06: unable to set message ready.");
			}
		}


	/// <summary>
	/// Acquire an authentication session for message processing as needed.
	/// </summary>
	private void AuthenticationSessionAcquire()
		{
		DebugVerifier.Assert(State == MPState.Authentication);

		if(Session == null)
			{
			Adapter.GetService(out IAuthenticationManager? authentication);

			bool request = Message.IsRequest;
			// A session is looked for when a request arrives from remote or a response leaves
			// locally, which means the message flows towards the node that answers it.
			bool session = request == true && IsFromRemote == true || request == false && IsFromRemote == false;
			// For a request the local end is the sender; for a response the roles swap, so local
			// and remote always name this node and its peer.
			NetworkAddress local = request == true ? Message.Sender : Message.Recipient;
			NetworkAddress remote = request == true ? Message.Recipient : Message.Sender;
			// A session is demanded only for requests, and only for authentication messages or
			// locally originated ones; a remote request or any response may go without one.
			bool requiresession = request == true && (IsAuthentication == true || IsFromRemote == false);
			IAuthenticationSession? session2 = authentication!.AcquireSession(local, remote, requiresession, session);

			// A null session is turned into an exception, so Session is never null once this
			// method returns.
			if(session2 == null)
				{
				throw new ApplicationException($"E5196-12: authentication session not found.");
				}
			else
				{
				Session = session2;
				}
			}
		}


	/// <summary>
	/// Wait for session authentication. Returns immediately if authentication session is immediately ready.
	/// </summary>
	/// <returns>
	/// Awaitable task.
	/// </returns>
	public async Task AuthenticationWait()
		{
		DebugVerifier.Assert(Session != null);
		// Session must already be acquired, which happens only in the Authentication state.
		await Session!.EnqueueWaiter();
		}


	/// <summary>
	/// Perform required message authentication work.
	/// </summary>
	/// <returns>
	/// An action code suggesting what to do next.
	/// </returns>
	private MPAction Authenticate()
		{
		MPAction action = MPAction.Continue;

		// Since this is an intermediate state, we should arrive there with the following:
		DebugVerifier.Assert(State == MPState.Authentication);
		DebugVerifier.Assert(Route != null);

		// Discover the type of message and do one of the following actions:
		if(this.Message is TransmissionStatusMessage || MessageClass.GetMessageType(this.Message).Kind == MessageKind.Control)
			{
			// Transmission status messages and control messages need no authentication.
			SetState(MPState.Dispatch);
			}
		else if(IsLocalTransmission || IsRelayTransmission)
			{
			// Local transmissions can be dispatched to the local NST directly.  Relay transmissions do not originate locally
			// and are only relayed between two other network nodes.
			SetState(MPState.Dispatch);
			}
		else
			{
			// We have a network-level message that we may need to encode (outgoing)
			// or decode (incoming).  Create a session if one is available.

			AuthenticationSessionAcquire();

			// Create or validate the message authentication data.
			if(IsAuthentication == true)
				{
				// Authentication messages are the sole exception to having an authentication session.
				// Authentication information is formatted in the message by the application.
				SetState(MPState.Dispatch);
				}
			else if(Session.IsAuthenticated == false)
				{
				// Re-attempt authentication.
				action = MPAction.Authenticate;
				}
			else
				{
				if(IsFromRemote == true)
					{
					// Incoming.
					DebugVerifier.Assert(IsToRemote == false);
					}
				else
					{
					// Outgoing.
					DebugVerifier.Assert(IsToRemote == true);
					}

				// Incoming messages carry authentication data and are validated against it;
				// outgoing ones get it created here, so a remote message without data is
				// rejected.
				if(this.Message.AuthenticationData != null || IsFromRemote == true)
					{
					// Validate the authentication data; discard the message if not valid or missing.
					AuthenticationDataFomatter.ValidateMessageAuthenticationData(Session, this.Message);
					}
				else
					{
					DebugVerifier.Assert(IsFromRemote == false);
					// The data is attached before Dispatch, which may serialize the message, so
					// the serialized form carries it.
					this.Message.AuthenticationData = AuthenticationDataFomatter.CreateMessageAuthenticationData(Session, this.Message);
					}

				// Enter the Dispatch state.
				SetState(MPState.Dispatch);
				}
			}

		return action;
		}


	/// <summary>
	/// Assign a connector to the message context.
	/// </summary>
	/// <param name="connector">
	/// The connector to assign.
	/// </param>
	public void AssignConnector(IConnector connector)
		{
		// A connector can only be attached after Convey has chosen a remote route.
		if (State == MPState.Deliver)
			{
			Connector = connector;
			SetState(MPState.Connector);
			}
		else
			{
			throw new InvalidOperationException();
			}
		}


	/// <summary>
	/// Perform routing service for the message context.
	/// </summary>
	/// <returns>
	/// An action code suggesting what to do next.
	/// </returns>
	private MPAction Routing()
		{
		MPAction action;
		ILogicalRoute? route = Recipient.BestRoute;

		if(route != null)
			{
			// Authentication messages have special dependencies to the service dispatcher.
			// May causes some behavioral coupling between routing ad authentication here.
			if(route.Metric == 0 && IsAuthentication == true)
				{
				ILogicalRoute? dispatcherRoute = Adapter.NRT.GetEntry(Adapter.LocalAddress)?.BestRoute;

				// If the adapter's own address has no route, the message cannot proceed, so an
				// exception is thrown instead of waiting.
				if (dispatcherRoute == null)
					{
					throw new ApplicationException($"E5192-06: failed to acquire local service-dispatcher route for authentication.");
					}

				Route = dispatcherRoute;
				SetState(MPState.Dispatch);
				}
			else
				{
				Route = route;
				SetState(MPState.Authentication);
				}

			action = MPAction.Continue;
			}
		else
			{
			Trace(true, LogSeverity.Warning, $"W5097-09: @Routing wait for {Recipient.DestinationAddress} [{Recipient}] ...");
			// Route stays unset and the state stays Routing, so the caller retries after waiting;
			// RouteWaitTimeout is 3 seconds in this state.
			action = MPAction.RouteWait;
			}

		return action;
		}


	/// <summary>
	/// Perform dispatch service for the message context.
	/// </summary>
	/// <returns>
	/// An action code suggesting what to do next.
	/// </returns>
	private MPAction Dispatch()
		{
		MPAction action;
		DebugVerifier.Assert(State == MPState.Dispatch);

		// The following logic defines message dispatch here:
		if(IsToRemote == false)
			{
			// Local transmission (no hops passed between networks) are always converted to typed messages:
			if(this.Message is RelayMessage message)
				{
				// Only a complete typed relay message that the route does not want in relay form
				// is deserialized; every other local message is conveyed unchanged.
				if(GetWantRelay(message) == false && message.IsTyped == true)
					{
					// Message is not relevant to routing, and has a typed deserializer.
					if(message.IsBodyComplete == true)
						{
						SetState(MPState.TranslateIncoming);
						action = MPAction.Continue;
						}
					else
						{
						// We need the entire message here to enforce encryption and content-signature.
						SetState(MPState.WaitMessage);
						// SetMessageReady later moves WaitMessage on to TranslateIncoming once the
						// body has been read in full.
						action = MPAction.MessageWait;
						}
					}
				else
					{
					// Convert to a raw message and convey the message appropriately:
					SetState(MPState.Convey);
					action = MPAction.Continue;
					}
				}
			else
				{
				// Convert to a raw message and convey the message appropriately:
				SetState(MPState.Convey);
				action = MPAction.Continue;
				}
			}
		else
			{
			// Serialization required before the message is conveyed to a remote network.
			this.Message = MessageSerialization.SerializeMessage(this.Message);
			SetState(MPState.Convey);
			action = MPAction.Continue;
			}

		return action;
		}


	/// <summary>
	/// Translate the incoming message from Relay form to a CUBE.NET typed message.
	/// </summary>
	/// <returns>
	/// An action code suggesting what to do next.
	/// </returns>
	private MPAction TranslateIncoming()
		{
		if (this.Message is RelayMessage message)
			{
			// A body that can no longer be written is taken as complete; a writable body means
			// reading is still in progress.
			if (message.Body.CanWrite == false)
				{
				ushort typeid = message.Type.TypeID;
				Type? type;

				// Message type ID 0 is never deserialized, and neither is an ID with no registered
				// serializer; the relay message then goes on as it is.
				if (typeid != 0 && (type = MessageTypeRegistry.Instance.Lookup(typeid)) != null)
					{
					this.Message = MessageSerialization.DeserializeMessage(message);
					}
				}
			else
				{
				throw new InvalidOperationException($"E4036-12: expected complete message.");
				}
			}
		
		// Every path that does not throw continues to Convey, whether or not a translation took
		// place.
		SetState(MPState.Convey);
		return MPAction.Continue;
		}


	/// <summary>
	/// Convey the message to a local node or up to the connector indicated by Route.Metric.
	/// </summary>
	/// <returns>
	/// An action code suggesting what to do next.
	/// </returns>
	private MPAction Convey()
		{
		MPAction action;

		// Only an ILocalRoute is delivered to a node; any other route must have a positive metric
		// and waits in Deliver until AssignConnector is called.
		if(Route is ILocalRoute localRoute)
			{
			// Sending to local node.
			DebugVerifier.Assert(Route.Metric == 0);
			DebugVerifier.Assert(localRoute.Node != null);
			Node = localRoute.Node;
			SetState(MPState.Execute);
			action = MPAction.MessageToNode;
			}
		else
			{
			// Sending to connector.
			DebugVerifier.Assert(0 < Route!.Metric);
			SetState(MPState.Deliver);
			action = MPAction.MessageToRoute;
			}

		return action;
		}


	/// <summary>
	/// Get a value indicating that the message context wants relay messages.
	/// </summary>
	public bool GetWantRelay(Message message)
		{
		// With no route, or a route that gives no options, relay form is assumed wanted, so such
		// messages are never translated.
		return (Route as ILogicalRouteOptions)?.WantRelay(message) ?? true;
		}
	}
