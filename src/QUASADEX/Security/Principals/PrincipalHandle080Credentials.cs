/*
 * Runs authentication actions one at a time per context and holds the handle's cookie collection.
 * Synchronize queues an event and blocks the caller. The handler adds it to that context's queue
 * and starts a task only if none is pending. The task runs the action off the event loop, then
 * queues a completion event. That event clears Pending, starts the next action or drops the empty
 * queue, and completes the original event, which releases the caller. For example, two calls for
 * one context run in order, and the queue is removed after the second finishes.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Threading.Tasks;

using Common;

namespace QUASADEX.Security.Principals
{
  using QUASADEX.Commands;
  using QUASADEX.Commands.Security;
  using QUASADEX.Commands.Storage;
  using QUASADEX.Commands.Workspace;
  using QUASADEX.Interfaces;
  using QUASADEX.StereoTypes.Notifications;
  using Extensions;
  using Diagnostics;

  public abstract class PrincipalHandle080Credentials : PrincipalHandle070Logging
  {
    public PrincipalHandle080Credentials(IExecutionTarget target) : base(target)
    {
      _container = new CookieContainer();
      _cookiecollection = ObjectFactory.CreateInstance<IWebCookieCollection>(
        _container,
        this,
        this
        );
      // Per-context queues, touched only by the two event handlers.
      _authenticators = new Dictionary<object, SynchronizationQueue>();
      this.AddHandler<SynchronizeAuthenticationEvent>(ProcessSynchronizeAuthentication);
      this.AddHandler<SynchronizeCompletedEvent>(ProcessSynchronizeCompleted);
    }

    #region IWebCookieContainerSource

    public override IWebCookieCollection GetCookieContainer()
    {
      return _cookiecollection;
    }
    #endregion

    #region private byType

    private readonly IWebCookieCollection
      _cookiecollection;

    private readonly CookieContainer
      _container;
    #endregion

    #region IPrincipalHandleAuthenticationSynchronizer

    public sealed override void Synchronize(object context, Action action)
    {
      var task = new SynchronizeAuthenticationEvent(context, action);

      QueueEvent(task).WaitAndValidate();
    }

    private class SynchronizeAuthenticationEvent : PrincipalWaitableEvent
    {
      public readonly object Context;
      public readonly Action Action;

      public SynchronizeAuthenticationEvent(object context, Action action)
      {
        // Context is the dictionary key, so a null context is rejected here.
        this.Context = context ?? throw new ArgumentNullException();
        this.Action = action;
      }
    }

    private class SynchronizeCompletedEvent : PrincipalEvent
    {
      public readonly SynchronizeAuthenticationEvent Previous;
      public readonly Exception Error;
      public object Context => Previous.Context;

      public SynchronizeCompletedEvent(SynchronizeAuthenticationEvent previous, Exception error)
      {
        this.Previous = previous;
        this.Error = error;
      }
    }

    private class SynchronizationQueue : Queue<SynchronizeAuthenticationEvent>
    {
      public SynchronizeAuthenticationEvent Pending;
    }

    private readonly Dictionary<object, SynchronizationQueue>
      _authenticators;

    private void ProcessSynchronizeAuthentication(SynchronizeAuthenticationEvent e)
    {
      if (_authenticators.TryGetValue(e.Context, out var queue) == false)
      {
        queue = new SynchronizationQueue();
        _authenticators.Add(e.Context, queue);
      }

      queue.Enqueue(e);
      ScheduleNext(queue);
    }

    private void ProcessSynchronizeCompleted(SynchronizeCompletedEvent e)
    {
      if (e.Error != null)
      {
        // The failure is logged and then passed on through Complete, so Synchronize still raises
        // it to its caller.
        Warning(true, $"W2128-07: [{nameof(SynchronizeCompletedEvent)}] failed: {e.Error?.Message}", e.Error);
      }

      if (_authenticators.TryGetValue(e.Context, out var queue))
      {
        queue.Pending = null;

        if (!ScheduleNext(queue))
        {
          _authenticators.Remove(e.Context);
        }
      }
      else
      {
        // No queue exists for this context, yet the original event is still completed below so its
        // caller does not wait forever.
        ReportUnhandledEvent(e);
      }

      e.Previous.Complete(e.Error);
    }

    /// <summary>
    /// Returns true while any action is still waiting, even when one is already pending. Pending is
    /// cleared before this call, so false after a completion means the queue can be dropped.
    /// </summary>
    private bool ScheduleNext(SynchronizationQueue queue)
    {
      bool result;

      if (0 < queue.Count)
      {
        if (queue.Pending == null)
        {
          var e = queue.Dequeue();

          queue.Pending = e;

          var task = new Task(()=> SynchronizeWork(e));
          task.Start();
        }

        result = true;
      }
      else
      {
        result = false;
      }

      return result;
    }

    private void SynchronizeWork(SynchronizeAuthenticationEvent e)
    {
      Exception error = null;

      try
      {
        e.Action();
      }
      catch (Exception x)
      {
        Warning(true, $"E4084-08: context [{e.Context}] synchronized action failed: {x.Message}", x);
        error = x;
      }

      // State changes go back through the event queue, so the dictionary is not touched from the
      // task's thread.
      QueueEvent(new SynchronizeCompletedEvent(e, error));
    }

    #endregion

  }
}
