/*
 * Keeps the table of live sessions, keyed by listener receiver and client endpoint, and handles
 * the session events. Listener accept callbacks look up or create sessions directly under a lock.
 * I/O reports, terminations and expiration sweeps are queued and run on the state machine. When
 * the proxy turns Active, an expiration check is scheduled; each sweep queues terminations for
 * idle sessions and then schedules the next sweep.
 */
using Common;
using Communication.Server.FrontendProxy.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using CaSession = Communication.Server.FrontendProxy.Abstract.Session;

namespace Communication.Server.FrontendProxy.Implementation
{
    public abstract class FrontendProxy03Sessions : FrontendProxy02Routes
    {
        /// <summary>
        /// Locked on every access, because LookupSession runs on listener accept threads while
        /// removal runs in event handlers.
        /// </summary>
        private readonly Dictionary<string, Abstract.Session> _sessions;

        public FrontendProxy03Sessions()
        {
            _sessions = new Dictionary<string, Abstract.Session>();
            AddHandler<SessionIOStatusEvent>(ProcessSessionIOStatus);
            AddHandler<SessionTerminateEvent>(ProcessSessionTerminate);
            AddHandler<ExpireSessionsEvent>(ProcessExpireSessions);
        }

        public sealed override CaSession LookupSession(Listener listener, object sender, Func<Listener, object, CaSession> factory)
        {
            string key = BuildSessionKey(listener.Receiver, sender);
            lock (_sessions)
            {
                // The factory runs inside the lock. A later connection with the same key gets the
                // existing session, and its factory is not called.
                if (!_sessions.TryGetValue(key, out Abstract.Session session))
                {
                    session = factory(listener, sender);
                    _sessions.Add(key, session);
                    Trace($"session [{session}] created key {key.Quote()}.");
                }
                return session;
            }
        }

        public sealed override void ReportSession(CaSession session, BufferDirection which, bool pending)
        {
            QueueEvent(new SessionIOStatusEvent(session, which, pending));
        }

        public override void TerminateSession(CaSession session, object reason, Exception error)
        {
            QueueEvent(new SessionTerminateEvent(session, reason));
        }

        protected override void OnStateChanged(StateBase sold, StateBase snew)
        {
            base.OnStateChanged(sold, snew);

            if (snew is Active)
            {
                ScheduleExpirationCheck();
            }
        }

        private void ProcessSessionIOStatus(SessionIOStatusEvent e)
        {
            // Which is a bit set: Both (0x3) runs the outgoing branch and then the incoming
            // branch.
            if ((e.Which & BufferDirection.Outgoing) != 0)
            {
                if (e.Pending)
                    e.Session.Write(BufferDirection.Outgoing);
                else
                    e.Session.Read(BufferDirection.Outgoing);
            }
            if ((e.Which & BufferDirection.Incoming) != 0)
            {
                if (!e.Pending)
                    e.Session.Read(BufferDirection.Incoming);
                else
                    e.Session.Write(BufferDirection.Incoming);
            }
        }

        private void ProcessSessionTerminate(SessionTerminateEvent e)
        {
            bool empty = false;
            CaSession found;
            // Rebuilds the key from the session's own listener and requestor. OriginalRequestor is
            // the same RemoteEndPoint used at lookup, so the strings match.
            string key = BuildSessionKey(e.Session.Parent.Receiver, e.Session.OriginalRequestor);
            lock (_sessions)
            {
                if (_sessions.TryGetValue(key, out found))
                {
                    _sessions.Remove(key);
                    Trace($"session [{key}] terminated [{e.Reason}].");
                    empty = !_sessions.Any();
                }
                else
                {
                    Warning($"W2492-08: FPROXY session {key.Quote()} was not found.");
                }
            }
            // Close runs outside the lock. found is null when the key was missing, for example
            // when a second terminate was queued for a session already removed.
            found?.Close();
            if (empty) Log.Information("M2492-08: FPROXY is idle.");
        }

        private void ProcessExpireSessions(ExpireSessionsEvent e)
        {
            int count = 0;
            lock (_sessions)
            {
                foreach (CaSession s in _sessions.Values.Where(s => s.IsExpired))
                {
                    // Only queues terminations. Entries are removed later, when each
                    // SessionTerminateEvent is handled, so the dictionary does not change during
                    // this loop.
                    QueueEvent(new SessionTerminateEvent(s, "expired"));
                    ++count;
                }
            }
            if (0 < count) Trace($"expired {count} session(s).");
            ScheduleExpirationCheck();
        }

        private void ScheduleExpirationCheck()
        {
            Scheduler.SetTimeout("session-expiration", SessionCheckInterval, () => QueueEvent(new ExpireSessionsEvent()));
        }

        private string BuildSessionKey(object receiver, object sender)
        {
            return $"{receiver}:{sender}";
        }
    }
}
