/*
 * Serializes chain extensions. Each request accepted in an IAcceptExtend state goes into
 * _pendingwrites, and FlushQueue starts the oldest one only from SynchronizedState by entering
 * ExtendRequestState and calling ExtendChain. An ExtendValidateEvent then moves to
 * ExtendValidateState and calls ExtendValidate, and an ExtendSuccessEvent completes the request
 * and returns to SynchronizedState. Every entry into SynchronizedState queues an ExtendFlushEvent,
 * so queued writes start one after another.
 */
using QUASADEX.Handles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Catalog.Implementation.ChainHandle
{
   abstract class ChainHandle03Write : ChainHandle02Read
   {
      //  MEMBERS ---
      //
      readonly Queue<ExtendChainEvent> _pendingwrites;

      public ChainHandle03Write(IExecutionTarget target) : base(target)
      {
         _pendingwrites = new Queue<ExtendChainEvent>();
         // No abstract handler exists for ExtendFlushEvent, so it is wired to the machine directly
         // here.
         AddHandler<ExtendFlushEvent>(ProcessExtendFlush);
      }


      protected override void OnStateChanged(ChainState sold, ChainState snew)
      {
         base.OnStateChanged(sold, snew);
         if (snew is SynchronizedState)
         {
            // Queued rather than called, so the flush runs as its own event after the current
            // transition finishes.
            QueueEvent(new ExtendFlushEvent());
         }
      }

      protected override void ProcessExtendChain(ExtendChainEvent e)
      {
         Exception error = null;
         var handled = false;
         try
         {
            // Extending states also accept, so a request arriving mid-extension waits in the
            // queue; FlushQueue starts nothing until SynchronizedState returns.
            if (State is IAcceptExtend)
            {
               _pendingwrites.Enqueue(e);
               FlushQueue();
               handled = true;
            }
            else
            {
               throw new InvalidOperationException("E2309-07: unable to extend chain in state [" + State + "].");
            }
         }
         catch (Exception x)
         {
            error = x;
         }
         if (!handled)
         {
            e.Complete(error);
         }
      }

      protected override void ProcessExtendValidate(ExtendValidateEvent e)
      {
         if (State is ExtendRequestState)
         {
            SetState(new ExtendValidateState(e));
            ExtendValidate(e);
         }
         else
         {
            ReportUnhandledEvent(e);
         }
      }

      void ProcessExtendFlush(ExtendFlushEvent e)
      {
         FlushQueue();
      }

      protected override void ProcessExtendSuccess(ExtendSuccessEvent e)
      {
         if (State is ExtendValidateState state)
         {
            // The waiter is completed first, and the following state change then triggers the
            // flush for the next request.
            state.E.Complete(null);
            SetState(new SynchronizedState());
         }
         else
         {
            ReportUnhandledEvent(e);
         }
      }

      void FlushQueue()
      {
         if (State is SynchronizedState && _pendingwrites.Any())
         {
            var e = _pendingwrites.Dequeue();
            try
            {
               ValidateChain();
               SetState(new ExtendRequestState(e));
               ExtendChain(e);
            }
            catch (Exception x)
            {
               e.Complete(x);
               // If ExtendChain failed after the state moved, reverting to SynchronizedState
               // queues a flush through OnStateChanged; if ValidateChain threw, the state never
               // changed, so a flush is queued explicitly so the remaining requests are not left
               // waiting.
               if (State is ExtendRequestState)
               {
                  SetState(new SynchronizedState());
               }
               else
               {
                  QueueEvent(new ExtendFlushEvent());
               }
            }
         }
      }
   }
}
