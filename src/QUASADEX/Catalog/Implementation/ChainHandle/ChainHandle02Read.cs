/*
 * Handles read requests against the chain. A read is parked only from HeadState, where it joins
 * _pendingreaders and a ReadNextEvent is queued; CompletePendingReaders later releases every
 * parked reader with one shared error or null. In any other state the request completes at once:
 * from SynchronizedState with null, from FailedState with the stored error, and otherwise with an
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Common;
using QUASADEX.Handles;

namespace QUASADEX.Catalog.Implementation.ChainHandle
{
   abstract class ChainHandle02Read : ChainHandle01State
   {
      //  MEMBERS ---
      //

      readonly Queue<ReadSynchronousEvent> _pendingreaders;

      public ChainHandle02Read(IExecutionTarget target) : base(target)
      {
         _pendingreaders = new Queue<ReadSynchronousEvent>();
      }

      protected sealed override void ProcessRead(ReadSynchronousEvent e)
      {
         Exception error = null;
         // True only when the request is parked; every other path, including a thrown exception,
         // completes e exactly once below.
         var oktostart = false;
         try
         {
            if (State is SynchronizedState)
            {

            }
            else if (State is HeadState)
            {
               // start read
               _pendingreaders.Enqueue(e);
               QueueEvent(new ReadNextEvent());
               oktostart = true;
            }
            else if (State is FailedState failedState)
            {
               error = failedState.Error;
            }
            else
            {
               throw new InvalidOperationException("E2309-08: chain handle cannot be read in state [" + State + "].");
            }
         }
         catch (Exception x)
         {
            error = x;
         }
         if (!oktostart)
         {
            e.Complete(error);
         }
      }

      //  validate that chain is "good" without modifying
      //
      protected sealed override void ProcessReadNext(ReadNextEvent e)
      {
         if (State is HeadState)
         {
            // Validates the chain without modifying it, as the comment above says; in both head
            // and synchronized states ReadNext leads to the same call.
            ValidateChain();
         }
         else if (State is SynchronizedState)
         {
            ValidateChain();
         }
         else if (State is ExtendRequestState || State is ExtendValidateState)
         {

         }
         else
         {
            ReportUnhandledEvent(e);
         }
      }

      protected void CompletePendingReaders(Exception error)
      {
         // Every parked reader gets the same error; an empty queue makes this a no-op.
         while (_pendingreaders.Count > 0)
         {
            _pendingreaders.Dequeue().Complete(error);
         }
      }

   }
}
