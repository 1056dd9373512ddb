/*
 * Throttles one client: it counts the client's connections and limits how many of its request
 * contexts execute at once, queuing the overflow and refusing beyond that. QueueExecute either
 * schedules a context at once, queues it, or returns false. A report of ExecuteCompleted frees a
 * slot and drains the queue into the free slots. Every counter and collection is guarded by the
 * one lock object.
 */
using Communication.Server.HTTP.Abstract;
using System.Collections.Generic;
using System.Linq;

namespace Communication.Server.HTTP.Implementation
{
	public class HttpServerClientInfo
	{
		public string ID { get; private set; }

		public bool IsConnectionCountExceeded { get { return false; } }

		public int ActiveCount { get { return _activecount; } }
		public int QueuedCount { get { lock (_lockobj) return _queue.Count; } }
		public int ExecutingCount { get { lock (_lockobj) return _executing.Count; } }

		private object _lockobj = new object();
		private int _activecount = 0;
		private Queue<HttpContextLocal> _queue = new Queue<HttpContextLocal>();
		private HashSet<HttpContextLocal> _executing = new HashSet<HttpContextLocal>();

		public static int MaximumParallelExecute = 10;
		public static int MaximumQueueLength = 10;

		public HttpServerClientInfo(string id)
		{
			ID = id;
		}
		public void ReportContext(HttpContextLocal context, HttpServerClientEvent e)
		{
			lock (_lockobj)
			{
				switch (e)
				{
					case HttpServerClientEvent.Created:
						_activecount += 1;
						break;
					case HttpServerClientEvent.Closed:
						_activecount -= 1;
						break;
					case HttpServerClientEvent.ExecuteRun:
						break;
					case HttpServerClientEvent.ExecuteCompleted:
						_executing.Remove(context);
						// The loop fills every free slot, not just the one that was freed. For
						// example, with MaximumParallelExecute at 10 and 9 still executing after
						// the removal, one queued context is dequeued and scheduled.
						while (_executing.Count < MaximumParallelExecute && _queue.Any())
							ScheduleExecute(_queue.Dequeue());
						break;
				}
			}
		}
		public bool QueueExecute(HttpContextLocal context)
		{
			lock (_lockobj)
			{
				// With the throttle disabled on the context, both limits are bypassed. With the
				// defaults, an 11th concurrent context is queued and a 21st is refused with false.
				if (context.S.DisablePerClientThrottle || _executing.Count < MaximumParallelExecute)
				{
					ScheduleExecute(context);
					return true;
				}
				else if (_queue.Count < MaximumQueueLength)
				{
					_queue.Enqueue(context);
					return true;
				}
				else
				{
					Common.Log.Warning("client {0} too many requests ({1}, {2}), fail busy.", ID, _executing.Count, _queue.Count);
					return false;
				}
			}
		}
		private void ScheduleExecute(HttpContextLocal context)
		{
			lock (_lockobj)
			{
				// A context already in the executing set is logged and not handed off a second
				// time.
				if (!_executing.Contains(context))
					_executing.Add(context);
				else
				{
					Common.Log.Warning("W4085-01: [ScheduleExecute] context is already scheduled.");
					return;
				}
			}
			// Both callers already hold the lock, so the hand-off still runs under it.
			context.S.QueueExecute(context);
		}
	}
}
