/*
 * Runs a batch of child mastered operations through the context, with at most MaximumParallelism
 * in flight at once, and succeeds once all of them have finished. AddPending queues children while
 * the operation is still Initial and registers them for disposal with it. FlushPending enters
 * Working and launches the first batch. Each completed child moves from the active set to the
 * completed list and lets the next queued children start. The flush that finds both the queue and
 * the active set empty calls OnCompleted.
 */
using System;
using System.Collections.Generic;
using Common;

namespace BRIVOTEC.Consensus.Client.Operations.Abstract
	{
	public abstract class MultiMasteredOperation<O>: Operation where O: MasteredOperation
		{
		private readonly Queue<O>					_pending;

		private readonly List<O>					_completed;

		private readonly HashSet<O>					_active;

		public MultiMasteredOperation()
			{
			_active					= new HashSet<O>();

			_pending				= new Queue<O>();
			_completed				= new List<O>();
			}

		/// <summary>
		/// With the default of 2 and five children queued, two start at once, and each completion
		/// starts one more until the queue is empty.
		/// </summary>
		protected virtual int						MaximumParallelism		=> 2;

		protected IEnumerable<O>					OperationsCompleted		=> _completed;

		/// <summary>
		/// Children added through AddPending are registered here, so disposing this operation
		/// disposes them too.
		/// </summary>
		protected virtual DisposalContext			Disposal				{get;} = new DisposalContext(true);

		protected override void Dispose(bool disposing)
			{
			Disposal.Dispose();

			base.Dispose(disposing);
			}

		protected void AddPending(IEnumerable<O> ops)
			{
			if (!(State is Initial))
				throw new InvalidOperationException("E5244-08: already working.");

			lock (_syncroot)
				{	
				Disposal.AddDisposal(ops);

				lock (_syncroot)
					{
					foreach (O ope in ops)
						_pending.Enqueue(ope);
					}
				}
			}

		protected void FlushPending()
			{
			if (State is Initial)
				{
				SetState(new Working());
				}

			Flush();
			}

		private void Flush(O completeop = null)
			{
			bool complete			= false;
			List<O>launch			= new List<O>();

			lock (_syncroot)
				{
				if (completeop != null)
					{
					_active.Remove(completeop);
					_completed.Add(completeop);
					}

				while (0 < _pending.Count && _active.Count < MaximumParallelism)
					{
					var op = _pending.Dequeue();
					launch.Add(op);
					_active.Add(op);
					}
				}

			// Launches happen after the lock is released, so no lock is held while children start.
			foreach (O op in launch)
				{
				ExecuteOne(op);
				}

			lock (_syncroot)
				{
				complete = _pending.Count == 0 && _active.Count == 0;
				}

			if (complete)
				{
				OnCompleted();
				}
			}

		/// <summary>
		/// Any exception from executing a child is caught here and fails the whole operation.
		/// Otherwise the completed child is passed to Flush to start the next queued ones.
		/// </summary>
		private async void ExecuteOne(O op)
			{
			try
				{
				op					= (O)await Context.Execute(op);
				Flush(op);
				}
			catch (Exception ex)
				{
				SetFailed(ex);
				}
			}

		protected virtual void OnCompleted()
			{
			lock (_syncroot)
				{
				// If the operation is already Succeeded, a later flush that also finds everything
				// empty makes no second transition and raises no second Completed event.
				if (!(State is Succeeded))
					SetState(new Succeeded());
				}
			}

		private class Working: StateBase
			{
			public Working()
				{
				}
			}
		}
	}
