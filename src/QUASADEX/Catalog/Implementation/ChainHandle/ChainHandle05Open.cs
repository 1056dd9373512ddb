/*
 * Opens the handle. An open is accepted only from InitialState: it stores the catalog, looks up
 * the provider from it, enters OpeningState and parks the request. When the state later leaves
 * OpeningState, every parked open completes with the FailedState error if the new state is
 * FailedState, and with null otherwise.
 */
using QUASADEX.Handles;
using Common;
using Cube.Interface;
using System;

namespace QUASADEX.Catalog.Implementation.ChainHandle
{
   abstract class ChainHandle05Open : ChainHandle04Convert
   {
      //  MEMBERS ---
      //
      readonly WaitableEventQueue<OpenEvent> _waiters;
      QUASADEX.Interfaces.ICubeStorage _storage;
      IProvider _provider;

      protected override QUASADEX.Interfaces.ICubeStorage Catalog => _storage;
      protected override IProvider Provider => _provider;

      public ChainHandle05Open(IExecutionTarget target) : base(target)
      {
         _waiters = new WaitableEventQueue<OpenEvent>();
      }


      protected sealed override void ProcessOpen(OpenEvent e)
      {
         Exception error = null;
         var oktowork = false;
         try
         {
            if (State is InitialState)
            {
               _storage = e.Catalog;
               // Fills _provider through the catalog's GetService out parameter; if this throws,
               // the state stays InitialState and the open fails below.
               _storage.GetService(out _provider);
               SetState(new OpeningState());
               _waiters.Enqueue(e);
               oktowork = true;
            }
            else
            {
               throw new InvalidOperationException("E2422-05: chain handle open not allowed in state [" + State + "].");
            }
         }
         catch (Exception x)
         {
            error = x;
         }
         // Rejected or failed opens complete immediately and are never parked.
         if (!oktowork) e.Complete(error);
      }

      protected override void OnStateChanged(ChainState sold, ChainState snew)
      {
         base.OnStateChanged(sold,snew);
         if (sold is OpeningState)
         {
            // State already holds the new state here, so this equals checking snew.
            var error = (State as FailedState)?.Error;
            _waiters.Complete(error,null);
         }
      }
   }
}
