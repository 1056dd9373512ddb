/*
 * Acquires the key-store manager lazily and serves connect and open requests against it. The first
 * Connect or Open moves Initial to Acquiring, which queues AcquireManagerEvent; its handler starts
 * a background task that calls AcquireKeyStoreManager and posts back a ConnectManagerEvent or an
 * ErrorEvent. Requests that arrive while the state is Acquiring are parked. On Connected they are
 * queued again for reprocessing; on Failed or on disconnect they are completed with an error.
 * Opened store handles are cached by name, and the Collection property blocks a caller outside
 * event processing until the manager is available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using Security;

namespace QUASADEX.Security.Implementation.KeyStoreCollection
{
	public abstract class KeyStoreCollection02Manager : KeyStoreCollection01State
	{
		/// <summary>
		/// Parks the Connect and Open events that are received while the manager is still being
		/// acquired.
		/// </summary>
		private readonly Queue<KeyStoreContainerWaitableEvent> _acquisitionwaiters;
		/// <summary>
		/// Uses the default string comparer, so names match ordinally and case-sensitively.
		/// </summary>
		private readonly Dictionary<string, IKeyStoreHandle> _keystores;
		protected override IKeyStoreManager Collection => this.GetCollection();

		protected KeyStoreCollection02Manager(IExecutionTarget et)
			: base(et)
		{
			_acquisitionwaiters = new Queue<KeyStoreContainerWaitableEvent>();
			_keystores = new Dictionary<string, IKeyStoreHandle>();
		}

		protected override void OnStateChanged(StateBase sold)
		{
			// Base first, so the Disconnecting and Final handling runs before the reactions below.
			base.OnStateChanged(sold);

			if (this.State is Acquiring)
			{
				// Acquisition starts through an event rather than inline, so it runs as a separate
				// handler after this transition finishes.
				this.QueueEvent(new AcquireManagerEvent());
			}
			else if (this.State is Connected)
			{
				this.RestartAcquisitionWaiters();
			}
			else if (this.State is Failed f)
			{
				FailAcquisitionWaiters(f.E.Error);
			}
		}

		protected override void ProcessAcquireManager(AcquireManagerEvent e)
		{
			if (this.State is Acquiring)
			{
				// Runs the acquisition on a thread-pool task so event processing continues; its
				// result returns to the machine as an event.
				new Task(this.AcquireManagerWork).Start();
			}
			else
			{
				this.ReportUnhandledEvent(e);
			}
		}

		protected override void ProcessConnectManager(ConnectManagerEvent e)
		{
			if (this.State is Acquiring)
			{
				this.SetState(new Connected(e.KSM));
			}
			else
			{
				this.ReportUnhandledEvent(e);
			}
		}

		protected override void ProcessDisconnect(DisconnectEvent e)
		{
			// Disconnect is ignored in Disconnecting, Failed and Final. Parked waiters are failed
			// before the transition so none is left waiting.
			if (this.State is Initial || this.State is Connected || this.State is Acquiring)
			{
				this.FailAcquisitionWaiters(new InvalidOperationException("collection was disconnected while acquiring the manager."));
				this.SetState(new Disconnecting());
			}
		}

		protected override void ProcessConnect(ConnectEvent e)
		{
			Exception error = null;
			Boolean defer = false;

			try
			{
				// The first request moves Initial to Acquiring; the state is then checked again
				// because this call may have changed it.
				this.TriggerAcquisition();

				if (this.State is Acquiring)
				{
					// The event is not completed now; RestartAcquisitionWaiters queues it again
					// once the state is Connected.
					_acquisitionwaiters.Enqueue(e);
					defer = true;
				}
				else if (this.State is Connected c)
				{
					e.Result = c.KSM;
				}
				else throw new InvalidOperationException("E2176-12: collection cannot connect in state [" + this.State + "].");
			}
			catch (Exception x)
			{
				error = x;
			}

			// Completes with a null error on success or with the caught exception; deferred events
			// are completed later.
			if (!defer) e.Complete(error);
		}

		protected override void ProcessOpen(OpenEvent e)
		{
			System.Exception error = null;
			Boolean defer = false;

			try
			{
				this.TriggerAcquisition();

				if (this.State is Acquiring)
				{
					_acquisitionwaiters.Enqueue(e);
					defer = true;
				}
				else if (this.State is Connected)
				{
					e.Result = this.OpenHandle(e.NameRequested);
				}
				else throw new InvalidOperationException("E2159-12: collection cannot open key-store in state [" + this.State + "].");
			}
			catch (Exception x)
			{
				error = x;
			}

			if (!defer) e.Complete(error);
		}

		protected IKeyStoreHandle OpenHandle(String namerequested)
		{
			this.ValidateEventProcessing(true);

			// Callers must ensure the state is Connected; otherwise this cast throws.
			var manager = ((Connected)this.State).KSM;
			IKeyStoreHandle kh;

			// For example, opening "a" twice returns the same handle, and the second call skips
			// Lookup.
			if (!_keystores.TryGetValue(namerequested, out kh))
			{
				var specifier = new KeyStoreLocator();
				specifier.Kind = new CollectionKeyStoreSpecifier();
				specifier.Name = namerequested;
				specifier.Location = this.URI;
				var phandle = manager.Lookup(namerequested, true, null);
				kh = ObjectFactory.CreateInstance<IKeyStoreHandle>(this.Target, phandle, specifier);
				_keystores.Add(namerequested, kh);
				this.AddDependOn(kh);
			}

			return kh;
		}

		private void AcquireManagerWork()
		{
			// Guards that this runs on the background task and not inside a handler.
			this.ValidateEventProcessing(false);

			try
			{
				var ksm = this.AcquireKeyStoreManager();
				this.QueueEvent(new ConnectManagerEvent(ksm));
			}
			catch (Exception e)
			{
				this.QueueEvent(new ErrorEvent(e));
			}
		}

		private void FailAcquisitionWaiters(Exception error)
		{
			// Drains the queue and completes every waiter with the same exception.
			while (_acquisitionwaiters.Any())
			{
				_acquisitionwaiters.Dequeue().Complete(error);
			}
		}

		private void RestartAcquisitionWaiters()
		{
			//	add all acquisition-waiters back in queue
			while (_acquisitionwaiters.Any())
			{
				// Queued events return through ProcessConnect or ProcessOpen, which now find the
				// state Connected and complete them.
				this.QueueEvent(_acquisitionwaiters.Dequeue());
			}
		}

		protected void TriggerAcquisition()
		{
			// Only Initial starts acquisition, so further requests during Acquiring or Connected
			// do not start another one.
			if (this.State is Initial)
			{
				this.SetState(new Acquiring());
			}
		}

		private IKeyStoreManager GetCollection()
		{
			// This method waits for an event to be processed, so calls from inside event
			// processing are rejected.
			this.ValidateEventProcessing(false);

			// Fast path: when already connected, the manager is returned without queuing an event.
			if (this.State is Connected c)
			{
				return c.KSM;
			}

			var chandle = this.QueueEvent(new ConnectEvent()); //	Connect to the manager (this will internally ensure the manager is acquired)

			// Waits for the handler to complete the event, then returns the manager that the
			// handler stored in Result.
			return chandle.WaitAndValidate().Result;
		}
	}
}
