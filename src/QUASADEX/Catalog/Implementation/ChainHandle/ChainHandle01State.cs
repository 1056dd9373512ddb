/*
 * Wraps a generic event state machine, with object events and ChainState states starting in
 * InitialState, and gives derived layers protected access to the current state, transitions, event
 * queueing and handler registration. The nested Machine forwards each transition to
 * OnStateChanged, which later layers override in a chain that calls base first, and logs
 * transitions and processed events when the chain-events trace flag is on.
 */
using System;
using Common;
using QUASADEX.Handles;

namespace QUASADEX.Catalog.Implementation.ChainHandle
{
   abstract class ChainHandle01State : ChainHandle00Abstract
   {
      //  MEMBERS ---
      //
      readonly Machine _machine;

      //  API ---
      //
      virtual protected void OnStateChanged(ChainState sold, ChainState snew)
      {
      }

      //  State Machine API ---
      //
      protected ChainState State => _machine.State;

      protected void SetState(ChainState snew) => _machine.SetState(snew);

      /// <summary>
      /// Returns the same event so a caller can queue it and keep the reference, for example to
      /// wait on it or store it.
      /// </summary>
      protected E QueueEvent<E>(E e)
      {
         _machine.QueueEvent(e);
         return e;
      }

      protected void AddHandler<E>(Action<E> action) => _machine.AddHandler(action);

      //  STATE ---
      //
      public ChainHandle01State(IExecutionTarget target) : base(target)
      {
         // Built in this constructor, so it already exists when derived constructors run, such as
         // ChainHandle03Write calling AddHandler.
         _machine = new Machine(this);
      }

      //  VALIDATE ---
      //
      protected void ValidateEventProcessing(bool inside)
      {
         // Throws unless the machine's processing flag equals the expectation: inside=true
         // requires being within event processing, inside=false requires being outside it.
         if (_machine.IsProcessing != inside)
         {
            throw new InvalidOperationException("["+this+"] must"+(inside?"":" not")+" be in event-processing.");
         }
      }

      protected void ReportUnhandledEvent(object e)
      {
         Log.Warning("[{0,-30}] event [{1}] not handled in state [{2}].",this, e, State);
      }

      //  NESTED ---
      //
      class Machine : EventStateMachine<Object, ChainState>
      {
         readonly ChainHandle01State _parent;
         public Machine(ChainHandle01State parent) : base(new InitialState())
         {
            _parent = parent;
         }

         protected override void OnAfterStateChange(ChainState sold, ChainState snew)
         {
            // Base first, then logging, then the parent hook, so overrides such as the flush in
            // ChainHandle03Write already see the new State.
            base.OnAfterStateChange(sold, snew);
            if (_parent.ShowEvents)
            {
               Log.Pimp("[{0,-30}] state [{1,-40}] ====> [{2}].", _parent, sold, snew);
            }
            _parent.OnStateChanged(sold, snew);
         }

         protected override void OnAfterEventProcess(object e)
         {
            base.OnAfterEventProcess(e);
            if (_parent.ShowEvents)
            {
               Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}].", _parent, State, e);
            }
         }
      }
   }
}
