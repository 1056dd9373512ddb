/*
 * Drives a POP3 session as a state machine fed by an event queue: each public method queues a
 * request event and blocks until a handler completes it. Each handler checks the current State,
 * then either moves to a new state or completes the event with an InvalidOperationException.
 * OnStateChanged reacts to each new state by sending the matching protocol line, completing
 * waiters or starting a content read. Connecting runs Connected, ReadPrompt, RequestCapabilities,
 * an optional STARTTLS switch with a second CAPA, then USER and PASS. Commands keep their own step
 * state and return the session to Ready when done.
 */
using System;
using System.CodeDom;
using System.IO;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using Communication.Client.POP3.Abstract;
using Communication.Client.POP3.Implementation;
using System.Security.Policy;
using Common;

namespace Communication.Diagnostics
{
	/// <summary>
	/// Marker types with no members, told apart only by their type.
	/// </summary>
	public class Pop3CommandTraceFlag
	{
	}
	public class Pop3ClientCommandTraceFlag : Pop3CommandTraceFlag
	{
	}
	public class Pop3ClientEventsTraceFlag : Pop3CommandTraceFlag
	{
	}
}

namespace Communication.Client.POP3
{
	/// <summary>
	/// POP3 client.
	/// </summary>
	/// <remarks>
	/// Requests are queued as events and each queued event is dispatched
	/// to its own handler method. Outbound requests result in commands
	/// being transmitted to the server. Each command has its own class
	/// to keep its state.
	///
	/// When the server offers STARTTLS and the connection is not yet
	/// secure, the client switches to a secure connection before
	/// authenticating.
	/// </remarks>
	public class Pop3Client : Pop3Client0Z
	{
		private readonly byte[] _buffer;
		/// <summary>
		/// Holds waiters from both Quit and Close requests; Cleanup completes every one with no
		/// error, so a waiter queued while the session is busy stays blocked until a transition
		/// reaches Final.
		/// </summary>
		private readonly Queue<Common.WaitableEvent> _closewaiters;

		protected override Pop3Client Client
		{
			get { return this; }
		}

		public override string HostName
		{
			get;
			set;
		}

		public string UserName { get; set; }
		public string Password { get; set; }

		public Pop3Client()
		{
			_buffer = new byte[256];
			_closewaiters = new Queue<Common.WaitableEvent>();

			// Each handler is chosen by the event's type; ConnectEvent and WriteEvent, which this
			// class also queues, get no handler here.
			AddHandler<Pop3Client00Abstract.ConnectionReadyEvent>(ProcessConnectionReady);

			AddHandler<Pop3Client02Connect.SecurityChangedEvent>(ProcessSecurityChanged);

			AddHandler<Pop3Client01State.CloseEvent>(ProcessClose);
			AddHandler<Pop3Client00Abstract.CommandCompletedEvent>(ProcessCommandCompleted);
			AddHandler<Pop3Client00Abstract.GetHeadersEvent>(ProcessGetHeaders);
			AddHandler<Pop3Client00Abstract.GetMessageEvent>(ProcessGetMessage);
			AddHandler<Pop3Client00Abstract.ReadContentEvent>(ProcessReadContent);
			AddHandler<Pop3Client00Abstract.DeleteMessageEvent>(ProcessDelete);
			AddHandler<Pop3Client00Abstract.QuitEvent>(ProcessQuit);
		}

		public void Connect()
		{
			// Blocks on the queued connect request; OnStateChanged calls CompleteConnectWaiters
			// with null on Ready and with the error on Failed.
			var e = QueueEvent(new Pop3Client00Abstract.ConnectEvent());
			e.WaitAndValidate();
		}

		public IEnumerable<Pop3MessageHeader> GetHeaders()
		{
			// Runs STAT then UIDL through HeadersCommand; on success Result is the list built from
			// the UIDL lines, and any error is rethrown wrapped in ApplicationException.
			var c = QueueEvent(new Pop3Client00Abstract.GetHeadersEvent());
			c.Wait();
			if (c.Error != null)
				throw new ApplicationException("Failed to receive headers from POP3 server.", c.Error);
			return c.Result;
		}

		public Stream GetMessage(Pop3MessageHeader header)
		{
			// Only accepted from Ready (see ProcessGetMessage); the message is picked by
			// header.Index, and a failure is rethrown wrapped with the host name.
			var m = QueueEvent(new Pop3Client00Abstract.GetMessageEvent(header.Index));
			m.Wait();
			if (m.Error != null)
				throw new ApplicationException("E2210-25: POP3 failed to retrieve message from server " + HostName + ".", m.Error);
			return m.Result;
		}

		public void Delete(Pop3MessageHeader header)
		{
			// Sends nothing itself: ProcessDelete moves to DeleteCommand, whose initial line
			// CommandBegin sends.
			var d = new Pop3Client00Abstract.DeleteMessageEvent(header.Index);
			QueueEvent(d).Wait();
			if (d.Error != null)
				throw new ApplicationException("POP3 delete operation failed.", d.Error);
		}

		public void Close()
		{
			// Returns without checking Error, and may wait until the session reaches Final (see
			// ProcessQuit).
			QueueEvent(new Pop3Client00Abstract.QuitEvent()).Wait();
		}

		//
		// Handlers
		//

		private void ProcessSecurityChanged(Pop3Client02Connect.SecurityChangedEvent e)
		{
			if (State is Pop3Client00Abstract.SecurityUpgrading)
			{
				// After the STARTTLS switch the capabilities are requested again; if IsSecure is
				// then true, ProcessCommandCompleted goes on to AuthenticateUser instead of asking
				// for STARTTLS again.
				SetState(new Pop3Client00Abstract.RequestCapabilities());
			}
			else
				ReportUnhandledEvent(e);
		}

		private void ProcessConnectionReady(Pop3Client00Abstract.ConnectionReadyEvent e)
		{
			if (State is Pop3Client00Abstract.Connected)
			{
				// Entering Connected queues ConnectionReadyEvent (see OnStateChanged); here the
				// client moves to ReadPrompt and starts reading the server's prompt.
				SetState(new Pop3Client00Abstract.ReadPrompt());
				ReadBegin();
			}
			else
				ReportUnhandledEvent(e);
		}

		private void ProcessReadContent(Pop3Client00Abstract.ReadContentEvent e)
		{
			try
			{
				// Reads are served only while a message body is being received; in any other state
				// the waiting reader is released with an InvalidOperationException instead of
				// blocking.
				var m = State as Pop3Client00Abstract.MessageContent;
				if (m != null)
				{
					m.SatisfyReader(e);
					ContinueReadingWhenNeeded();
				}
				else
					throw new InvalidOperationException("E2586-04: POP3 cannot read content in state [" + (State?.ToString()) + "].");
			}
			catch (Exception ex)
			{
				e.Complete(ex);
			}
		}

		private void ProcessCommandCompleted(Pop3Client00Abstract.CommandCompletedEvent e)
		{
			if (State is Pop3Client00Abstract.Command)
			{
				// CommandComplete returns to Ready, and OnStateChanged then calls Finish on the
				// command just left.
				CommandComplete();
			}
			else if (State is Pop3Client00Abstract.RequestCapabilities)
			{
				var c = (Pop3Client00Abstract.RequestCapabilities)State;
				// Example: on a plain link whose CAPA list includes STARTTLS, STARTTLS is sent and
				// the state becomes RequestSecuritySwitch; without it, or once IsSecure is true,
				// AuthenticateUser is entered and USER is sent.
				if (!IsSecure && c.Items.Contains("STARTTLS"))
				{
					SendCommand("STARTTLS");
					SetState(new Pop3Client00Abstract.RequestSecuritySwitch());
				}
				else
					SetState(new Pop3Client00Abstract.AuthenticateUser());
			}
			else
				ReportUnhandledEvent(e);
		}

		private void ProcessGetMessage(Pop3Client00Abstract.GetMessageEvent e)
		{
			Exception exception = null;
			// Once MessageCommand is entered it owns the event and completes it; only when that
			// did not happen is the event completed here, with the exception.
			bool notified = false;
			try
			{
				if (State is Pop3Client00Abstract.Ready)
				{
					SetState(new Pop3Client00Abstract.MessageCommand(e));
					notified = true;
				}
				else
					throw new InvalidOperationException("E2210-26: POP3 headers cannot be requested in state [" + (State?.ToString()) + "].");
			}
			catch (Exception ex)
			{
				exception = ex;
			}
			if (!notified)
				e.Complete(exception);
		}

		private void ProcessGetHeaders(Pop3Client00Abstract.GetHeadersEvent e)
		{
			try
			{
				if (State is Pop3Client00Abstract.Ready)
				{
					// HeadersCommand completes the event itself; only a rejected request is
					// completed here.
					SetState(new HeadersCommand(e));
				}
				else
					throw new InvalidOperationException("Headers cannot be requested in state [" + (State?.ToString()) + "].");
			}
			catch (Exception ex)
			{
				e.Complete(ex);
			}
		}

		private void ProcessDelete(Pop3Client00Abstract.DeleteMessageEvent e)
		{
			try
			{
				if (State is Pop3Client00Abstract.Ready)
				{
					SetState(new Pop3Client00Abstract.DeleteCommand(e));
				}
				else
					throw new InvalidOperationException("Cannot delete in state [" + (State?.ToString()) + "].");
			}
			catch (Exception ex)
			{
				e.Complete(ex);
			}
		}

		private void ProcessQuit(Pop3Client00Abstract.QuitEvent e)
		{
			// Quit waiters are completed by Cleanup on reaching Final, or at once when already
			// final; a client never connected or failed has no session to quit and goes to Final;
			// if the client is busy, the waiter stays queued until some later transition closes
			// the session.
			if (State is Pop3Client00Abstract.Final)
			{
				e.Complete(null);
				return;
			}
			// Queued before any state change so that Cleanup, run by OnStateChanged on entering
			// Final, finds it; from Ready the QUIT line is sent through the Quitting state.
			_closewaiters.Enqueue(e);
			if (State is Pop3Client00Abstract.Ready)
			{
				SetState(new Pop3Client00Abstract.Quitting());
			}
			else if ((State is Pop3Client00Abstract.Initial) || (State is Pop3Client00Abstract.Failed))
			{
				SetState(new Pop3Client00Abstract.Final());
			}
		}

		private void ProcessClose(Pop3Client01State.CloseEvent e)
		{
			// Already final, nothing to close
			if (State is Pop3Client00Abstract.Final)
			{
				e.Complete(null);
			}
			else
			{
				// Queued first for the same Cleanup as in ProcessQuit; unlike Quit, any state but
				// Ready drops straight to Final without sending QUIT, even while a command is
				// running.
				_closewaiters.Enqueue(e);
				// Hang up if not doing anything
				if (State is Pop3Client00Abstract.Ready)
				{
					SetState(new Pop3Client00Abstract.Quitting());
				}
				else
					SetState(new Pop3Client00Abstract.Final());
			}
		}

		private void AuthenticateBegin()
		{
			// CR and LF are stripped so a user name cannot end the line early and add another
			// command; a null name yields "USER " because concatenation treats null as empty.
			SendCommand("USER " + StripLineBreaks(UserName));
		}

		private void AuthenticateContinue()
		{
			SendCommand("PASS " + StripLineBreaks(Password));
		}

		/// <summary>
		/// Returns null for null input; otherwise every CR and LF is removed, so "a\r\nb" becomes
		/// "ab".
		/// </summary>
		private static string StripLineBreaks(string value)
		{
			return value?.Replace("\r", "").Replace("\n", "");
		}

		private void QuitBegin()
		{
			SendCommand("QUIT");
		}

		//
		// Commands
		//

		private void SendCommand(string command)
		{
			// Only the trace is masked: a PASS line is logged as "PASS ??????" while the real
			// password still goes on the wire.
			if (ShowCommands)
			{
				var cmd = command;
				if (cmd.StartsWith("PASS"))
					cmd = "PASS ??????";
				TraceSend(cmd);
			}
			// Each command gets the CRLF terminator POP3 requires, is UTF-8 encoded, and is handed
			// to the queue as a WriteEvent rather than written directly.
			byte[] buffer = (command + "\r\n").ToUTF8();
			QueueEvent(new Pop3Client00Abstract.WriteEvent(buffer, 0, buffer.Length));
		}

		private void CommandBegin(Pop3Client00Abstract.Command snew)
		{
			// A command whose GetInitialCommand returns null sends nothing on entry.
			var c = snew.GetInitialCommand();
			if (null != c)
				SendCommand(c);
		}

		protected override void CommandComplete()
		{
			// Every finished command returns the session to Ready, which makes OnStateChanged call
			// Finish on it.
			SetState(new Pop3Client00Abstract.Ready());
		}

		protected override void OnStateChanged(Pop3Client00Abstract.StateBase sold, Pop3Client00Abstract.StateBase snew)
		{
			base.OnStateChanged(sold, snew);

			// Only one branch runs per new state, taken in the order below, so a state matching
			// two checks gets the first.
			if (snew is Pop3Client00Abstract.Connected)
			{
				QueueEvent(new Pop3Client00Abstract.ConnectionReadyEvent());
			}
			else if (snew is Pop3Client00Abstract.RequestCapabilities)
			{
				SendCommand("CAPA");
			}
			else if (snew is Pop3Client00Abstract.AuthenticateUser)
			{
				AuthenticateBegin();
			}
			else if (snew is Pop3Client00Abstract.AuthenticatePassword)
			{
				AuthenticateContinue();
			}
			else if (snew is Pop3Client00Abstract.Ready)
			{
				// Every entry into Ready completes pending connect waiters, including the return
				// after each command.
				CompleteConnectWaiters(null);
			}
			else if (snew is Pop3Client00Abstract.Failed)
			{
				CompleteConnectWaiters(((Pop3Client00Abstract.Failed)snew).Error);
			}
			else if (snew is Pop3Client00Abstract.Closing)
			{
			}
			else if (snew is Pop3Client00Abstract.Final)
			{
				Cleanup();
			}
			else if (snew is Pop3Client00Abstract.Command)
			{
				CommandBegin((Pop3Client00Abstract.Command)snew);
			}
			else if (snew is Pop3Client00Abstract.MessageContent)
			{
				ReadBegin();
			}
			else if (snew is Pop3Client00Abstract.Quitting)
			{
				SendCommand("QUIT");
			}

			// This comes after the handling of the new state
			if (sold is Pop3Client00Abstract.Command)
			{
				// A command left for Ready is finished, one left for Failed gets the failure's
				// error; leaving it for any other state calls neither.
				if (snew is Pop3Client00Abstract.Ready)
				{
					((Pop3Client00Abstract.Command)sold).Finish();
				}
				else if (snew is Pop3Client00Abstract.Failed)
				{
					((Pop3Client00Abstract.Command)sold).OnError(((Pop3Client00Abstract.Failed)snew).Error);
				}
			}

			// A message read in progress is cancelled whenever its state is left, whatever the new
			// state.
			if (sold is Pop3Client00Abstract.MessageContent)
			{
				((Pop3Client00Abstract.MessageContent)sold).Cancel();
			}
		}

		protected override void Cleanup()
		{
			base.Cleanup();

			// Base cleanup runs first, then every close waiter is completed with no error.
			CompleteWaiters(_closewaiters, null);
		}

		private void CompleteWaiters(Queue<WaitableEvent> w, Exception error)
		{
			// Drains the whole queue, so each waiter queued so far is completed once.
			while (w.Any())
				w.Dequeue().Complete(error);
		}

		protected override int ReadContent(Pop3ClientReadStream crs, byte[] buffer, int offset, int count)
		{
			// Runs on the reader's thread: it queues the request, blocks until it is completed,
			// and returns Result as the number of bytes read.
			var e = QueueEvent(new Pop3Client00Abstract.ReadContentEvent(crs, buffer, offset, count));
			e.WaitAndValidate();
			return e.Result;
		}

		/////////////////////////////////////////////////////////////////
		// Headers Command
		/////////////////////////////////////////////////////////////////

		private class HeadersCommand : Pop3Client00Abstract.Command
		{
			/// <summary>
			/// Steps through InitialStatus, UniqueIdentifiers and Completed; the step is told only
			/// by the type of _s, and only UniqueIdentifiers collects lines.
			/// </summary>
			private HeaderState _s;
			private readonly Pop3Client00Abstract.GetHeadersEvent _e;
			private readonly List<Pop3MessageHeader> _headers;

			public override bool ExpectingData => true;

			public HeadersCommand(Pop3Client00Abstract.GetHeadersEvent e)
				: base(e)
			{
				_s = new InitialStatus();
				_e = e;
				_headers = new List<Pop3MessageHeader>();
			}

			public override string GetInitialCommand()
			{
				return "STAT";
			}

			public override bool OnData(string line)
			{
				if (base.OnData(line))
				{
					// When base.OnData returns true during UIDL, the collected list becomes the
					// event's Result and the step moves to Completed; true is passed on in every
					// step.
					if (_s is UniqueIdentifiers)
					{
						_e.Result = _headers;
						_s = new Completed();
					}
					return true;
				}
				else
				{
					if (_s is UniqueIdentifiers)
					{
						// A UIDL line "1 abc" gives Index 1 and MessageKey "abc"; the split keeps
						// at most two parts, so a key with spaces stays whole, and a line without
						// a space throws on args[1].
						var args = line.Split(new char[] { ' ' }, 2);
						var header = new Pop3MessageHeader();
						header.Index = int.Parse(args[0]);
						header.MessageKey = args[1];
						_headers.Add(header);
					}
					return false;
				}
			}

			public override bool OnSuccess(Pop3Client client, string line)
			{
				if (_s is InitialStatus)
				{
					// If line is "2 320", MessageCount becomes 2 and TotalSize 320, and UIDL is
					// sent next; a line that does not split into two numbers throws.
					var values = line.Split(new char[] { ' ' }, 2).Select(long.Parse).ToArray();
					_e.MessageCount = values[0];
					_e.TotalSize = values[1];
					_s = new UniqueIdentifiers();
					client.SendCommand("UIDL");
					return false;
				}
				else
					return false;
			}

			private abstract class HeaderState
			{
				protected HeaderState() { }
			}
			private class InitialStatus : HeaderState { public InitialStatus() { } }
			private class UniqueIdentifiers : HeaderState { public UniqueIdentifiers() { } }
			private class Completed : HeaderState { public Completed() { } }
		}
		
	}
}
