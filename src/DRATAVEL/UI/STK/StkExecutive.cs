/*
 * Drives a screen flow as a state machine: Show queues a ShowEvent whose task yields the
 * StkResult, ProcessShow looks the screen up in the flow and enters Showing, and entering Showing
 * starts Device.Display in the background. Device input comes back as KeyInputEvents; when
 * ShouldComplete accepts a key it marks the input handled and queues a CompleteEvent, which
 * completes the waiting show with its result and returns to Initial. Display errors also return to
 * Initial, and entering Initial completes pending shows with an abort error.
 */
using System;
using System.Threading.Tasks;

using Common;
using Common.Stateful;

using DRATAVEL.UI.STK.Abstract;
using DRATAVEL.UI.STK.Devices;
using DRATAVEL.UI.STK.Screens;

namespace DRATAVEL.UI.STK
{

	///-------------------------------------------------------------------

	public class StkExecutive : StatefulObject
	{

		/// <summary>
		/// Holds show events waiting for their screen to finish; CompleteScreen completes them with
		/// the result or error.
		/// </summary>
		private readonly Common.WaitableEventQueue<ShowEvent> _showing;

		///------------------------------------------------

		public IStkDevice Device { get; }

		public StkFlow Flow { get; }

		///------------------------------------------------

		public StkExecutive (IStkDevice device, StkFlow flow)
		{
			Flow = (flow != null) ? flow : throw new ArgumentNullException();
			Device = (device != null) ? device : throw new ArgumentNullException();

			_showing = new Common.WaitableEventQueue<ShowEvent>();

			AddHandler<ShowEvent> (ProcessShow);
			AddHandler<ErrorEvent> (ProcessError);
			AddHandler<CompleteEvent> (ProcessComplete);
			AddHandler<KeyInputEvent> (ProcessKeyInput);

			// Input is raised from the background display task, so it is queued as an event rather
			// than acted on in the handler.
			Device.KeyInput += OnKeyInput;
		}

		private void OnKeyInput (object sender, StkKeyInputEventArgs args)
		{
			QueueEvent (new KeyInputEvent (args));
		}

		///------------------------------------------------

		protected bool Verbose => false;

		///------------------------------------------------
		// StatefulObject

		protected override bool ShowEvents => true;

		///------------------------------------------------

		public Task<StkResult> Show (string screen)
		{
			// The returned task finishes when the screen completes, is aborted, or is not found.
			return QueueEvent (new ShowEvent (screen)).Task;
		}

		///------------------------------------------------

		protected override void OnEnterState (StateBase snew)
		{
			base.OnEnterState (snew);

			if (snew is Showing showing)
			{
				ApplyScreen (showing.Screen);
			}
			else
			if (snew is Initial)
			{
				// Any entry into Initial completes pending shows with this abort error and an
				// empty result; ProcessComplete calls CompleteScreen with the real result before
				// it switches state.
				CompleteScreen (null, new ApplicationException ("E4730-08: STK screen aborted."));
			}
		}

		///------------------------------------------------

		private void ApplyScreen (StkScreen screen)
		{
			// These bits match the console device: 1 waits for a key on a select screen, 2 for a
			// line on an input screen, 0 shows a display screen only.
			int options = 0;

			try
			{
				switch (screen)
				{
					case DisplayScreen:
						break;
					case SelectScreen:
						options |= 1;
						break;
					case InputScreen:
						options |= 2;
						break;
					default:
						// An unlisted screen type is caught below and turned into an ErrorEvent,
						// not thrown to the caller.
						throw new NotSupportedException ($"E4730-06: TODO: support [{screen}].");
				}

				// no await. application will shutdown.

				Trace (true, $"M4731-02: apply screen {screen.Name.Quote()} options {options} ...");

				#pragma warning disable CS4014

				// Display runs detached and is not awaited, so entering the state returns at once;
				// its failures come back as ErrorEvents.
				Task.Factory.StartNew (async () =>
				{
					try
					{
						await Device.Display (screen.Body, screen.Header, options);
					}
					catch (Exception ex)
					{
						Warning (true, $"W4734-05: failed to apply screen {screen.Name.Quote()}:{ex.Message}", ex);
						QueueEvent (new ErrorEvent (ex));
					}
				});

				#pragma warning restore CS4014
			}
			catch (Exception e)
			{
				Warning (true, $"W4734-05: failed to apply screen {screen.Name.Quote()}:{e.Message}", e);
				QueueEvent (new ErrorEvent (e));
			}
		}

		///------------------------------------------------

		private void CompleteScreen (StkResult result, Exception error)
		{
			// The waiting show receives an empty StkResult rather than null when none is given.
			result = result ?? new StkResult();

			_showing.Complete (error, (e) => e.Result = result);
		}

		///------------------------------------------------

		private class Showing : StateBase
		{
			public StkScreen Screen { get; }
			/// <summary>
			/// Each show gets a fresh result that ShouldComplete fills in as keys arrive.
			/// </summary>
			public StkResult Result { get; }

			public Showing (StkScreen screen)
			{
				Screen = screen;
				Result = new StkResult();
			}
		}

		///------------------------------------------------

		private class ShowEvent : WaitableEventTaskBase<StkResult>
		{
			public string Screen { get; }

			public ShowEvent (string screen)
			{
				Screen = screen;
			}
		}

		private class CompleteEvent : EventBase
		{
			public CompleteEvent()
			{
			}
		}

		private class KeyInputEvent : EventBase
		{
			public StkKeyInputEventArgs Info { get; }

			public KeyInputEvent (StkKeyInputEventArgs args)
			{
				Info = args;
			}
		}

		private class ErrorEvent : EventBase
		{
			public Exception Error { get; }

			public ErrorEvent (Exception error)
			{
				Error = error;
			}
		}

		///------------------------------------------------

		private void ProcessShow (ShowEvent e)
		{
			// q is true once the event is handed to _showing, which then owns its completion;
			// otherwise it is completed here, carrying any lookup or state-change error.
			bool q = false;
			Exception error = null;

			try
			{
				if (Flow.ScreenMap.TryGetValue (e.Screen, out StkScreen screen))
				{
					q = _showing.Enqueue (e);

					SetState (new Showing (screen));
				}
				else
				{
					// Caught below and passed to the waiting event, so the task from Show faults
					// with this error.
					throw new ArgumentException ($"E4730-05: STK screen {e.Screen.Quote()} was not found.");
				}
			}
			catch (Exception e2)
			{
				error = e2;
			}

			if (!q) e.Complete (error);
		}

		private void ProcessError (ErrorEvent e)
		{
			Warning (true, $"W4730-07: STK error: {e.Error.Message}", e.Error);

			// Only a Showing state is reset to Initial; in any other state the error is just
			// logged.
			if (State is Showing) SetState (new Initial());
		}

		private void ProcessComplete (CompleteEvent e)
		{
			if (State is Showing showing)
			{
				CompleteScreen (showing.Result, null);

				SetState (new Initial());
			}
			else
			{
				// A complete that arrives outside Showing is not applied and goes to
				// ReportUnhandledEvent.
				ReportUnhandledEvent (e);
			}
		}

		private void ProcessKeyInput (KeyInputEvent e)
		{
			if (State is Showing showing)
			{
				Trace (Verbose, $"M4731-01: key {e.Info.Key} pressed ...");

				// Setting WasHandled ends the device's read loop; an unaccepted key leaves the
				// device reading again.
				if (ShouldComplete (showing, e.Info.Key))
				{
					e.Info.WasHandled = true;

					QueueEvent (new CompleteEvent());
				}
			}
			else
			{
				ReportUnhandledEvent (e);
			}
		}

		private bool ShouldComplete (Showing showing, string key)
		{
			// Starts true, so Escape and any key on a display screen complete it, and Escape
			// leaves the result unaccepted.
			bool should = true;

			var result = showing.Result;

			const string EscapeKey = "\u001b";

			if (key == EscapeKey)
			{
				// nope
			}
			else
			if (showing.Screen is SelectScreen ss)
			{
				// Keys are 1-based: with three options, "2" gives Selection 1 and Text Values[1],
				// while "0", "4" or "x" keep the screen open.
				if (int.TryParse (key, out int value) && (0 < value) && (value <= ss.Options.Length))
				{
					result.Selection = value - 1;
					result.Text = ss.GetValue (result.Selection);
					result.Accepted = true;
				}
				else
				{
					should = false;
				}
			}
			else
			if (showing.Screen is InputScreen)
			{
				// Any line, even an empty one, is accepted and becomes the result text.
				result.Accepted = true;
				result.Text = key;
				should = true;
			}

			Trace (Verbose, $"M4731-03: should complete => {should}");

			return should;
		}
	}

	///////////////////////////////////////////////////////////////////
}
