/*
 * Declares the abstract base of a chain handle, which combines a public surface for reading,
 * writing and fetching content with abstract hooks that later layers fill in, plus the state and
 * event types a state machine uses to drive open, read and extend. States form a small hierarchy:
 * ExtendingState carries the ExtendChainEvent being served, FailedState carries an error, and
 * SynchronizedState and both extending states implement IAcceptExtend, which the write layer
 * checks before queuing an extension. OpenEvent, ReadSynchronousEvent and ExtendChainEvent derive
 * from WaitableEvent, so callers can wait on them until a handler completes them with an error or
 * null. BlockReport is a flat record of one stored block, later converted into ChainBlockInfo.
 */
using System;
using System.Diagnostics;
using System.IO;
using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Chain;
using QUASADEX.Diagnostics;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Operations;
using Cube.Interface;
using Security.Interfaces;

namespace QUASADEX.Catalog.Implementation.ChainHandle
{
   abstract partial class ChainHandle00Abstract : Handle, IChainHandle
   {
      //  API ---
      //
      public abstract byte[] Anchor { get; }
      public abstract byte[] Current { get; }
      public abstract long NextSequence { get; }

      /// <summary>
      /// Catalog and Provider are backed by fields that ChainHandle05Open sets only while
      /// processing an OpenEvent, so they are null before a successful open.
      /// </summary>
      protected abstract QUASADEX.Interfaces.ICubeStorage Catalog { get; }
      protected abstract IProvider Provider { get; }

      public abstract Stream GetContent(ChainBlockInfo info);

      public abstract byte[] Put(Stream content, out StreamLocator locator);

      public abstract ChainBlockCollection Read(ChainReadParameters parameters);

      public abstract void Write(ChainWriteParameters parameters);

      public string Label { get; set; }

      //  State Machine API ---
      //
      protected abstract void ExtendChain(ExtendChainEvent e);
      /// <summary>
      /// ExtendChain is called by FlushQueue right after entering ExtendRequestState, and
      /// ExtendValidate right after entering ExtendValidateState; ValidateChain runs before each
      /// extension and on every ReadNextEvent in the head or synchronized state.
      /// </summary>
      protected abstract void ExtendValidate(ExtendValidateEvent e);
      protected abstract void ValidateAnchor();
      protected abstract void ValidateChain();

      //  EVENTS ---
      //
      protected abstract void ProcessOpen(OpenEvent e);
      /// <summary>
      /// The layers in between implement these per-event handlers and decide by the current State
      /// whether an event is acted on, parked or reported as unhandled.
      /// </summary>
      protected abstract void ProcessRead(ReadSynchronousEvent e);
      protected abstract void ProcessReadNext(ReadNextEvent e);
      protected abstract void ProcessChainSynchronized(ChainSynchronizedEvent e);
      protected abstract void ProcessExtendChain(ExtendChainEvent e);
      protected abstract void ProcessExtendValidate(ExtendValidateEvent e);
      protected abstract void ProcessExtendSuccess(ExtendSuccessEvent e);

      //  STATE ---
      //
      public ChainHandle00Abstract(IExecutionTarget et) : base(et)
      {
      }

      //  OBJECT OVERRIDES ---
      //
      override public string ToString()
      {
         // Used as the prefix in every log line, so a null Label on a handle with ID 7 prints as
         // "<runtime type name>(7)".
         return (Label ?? GetType().Name) + "(" + ID + ")";
      }

      //  STATES and EVENTS ---
      //
      protected abstract class ChainState
      {
         /// <summary>
         /// States print as their type name, which is what the transition logs and error messages
         /// show.
         /// </summary>
         override public string ToString() => GetType().Name;
      }

      /// <summary>
      /// An extending state keeps the original request so that ProcessExtendSuccess can complete
      /// that same waiter; because it implements IAcceptExtend, new extend requests arriving
      /// mid-extension are queued instead of rejected.
      /// </summary>
      protected abstract class ExtendingState : ChainState, IAcceptExtend
      {
         public readonly ExtendChainEvent E;
         protected ExtendingState(ExtendChainEvent e)
         {
            E = e;
         }
      }

      protected class InitialState : ChainState
      {
      }

      protected class OpeningState : ChainState
      {
      }

      protected class HeadState : ChainState
      {
      }

      /// <summary>
      /// The only state from which FlushQueue starts the next queued write.
      /// </summary>
      protected class SynchronizedState : ChainState, IAcceptExtend
      {
      }

      protected class ExtendRequestState : ExtendingState
      {
         public ExtendRequestState(ExtendChainEvent e) : base(e) { }
      }

      protected class ExtendValidateState : ExtendingState
      {
         /// <summary>
         /// Unwraps the validate event back to the original ExtendChainEvent, so success completes
         /// the caller's request and not the validate event.
         /// </summary>
         public ExtendValidateState(ExtendValidateEvent e) : base(e.E) { }
      }

      /// <summary>
      /// The stored error is what a later read request, or a pending open leaving OpeningState, is
      /// completed with.
      /// </summary>
      protected class FailedState : ChainState
      {
         public readonly Exception Error;
         public FailedState(Exception error)
         {
            Error = error;
         }
      }

      protected abstract class ChainEvent
      {
         override public string ToString() => GetType().Name;
      }

      protected abstract class ChainWaitableEvent : WaitableEvent
      {
         override public string ToString() => GetType().Name;
      }

      protected class OpenEvent : ChainWaitableEvent
      {
         public readonly QUASADEX.Interfaces.ICubeStorage Catalog;
         public OpenEvent(QUASADEX.Interfaces.ICubeStorage catalog)
         {
            // A null catalog fails here in the constructor, so ProcessOpen never stores a null
            // catalog.
            Catalog = catalog ?? throw new ArgumentNullException();
         }
      }

      protected class QueryAnchorEvent : ChainEvent
      {
      }

      protected class ProtectionApplyEvent : ChainEvent
      {
         public readonly ISecurityStreamProtection Protection;
         public ProtectionApplyEvent(ISecurityStreamProtection protection)
         {
            Protection = protection;
         }
      }

      protected class AnchorValidatedEvent : ChainEvent
      {
         public readonly byte[] Head;
         public AnchorValidatedEvent(byte[] head)
         {
            Head = head;
         }
      }

      protected class ReadNextEvent : ChainEvent
      {
      }

      protected class ReadSynchronousEvent : ChainWaitableEvent
      {
      }

      protected class ChainSynchronizedEvent : ChainEvent
      {
      }

      /// <summary>
      /// ExtendChainEvent does not derive from this class; it derives from ChainWaitableEvent so it
      /// can be waited on, and carries its own Parameters field.
      /// </summary>
      protected abstract class ExtendEvent : ChainEvent
      {
         public readonly ChainWriteParameters Parameters;
         public ExtendEvent(ChainWriteParameters parameters)
         {
            Parameters = parameters;
         }
      }

      protected class ExtendChainEvent : ChainWaitableEvent
      {
         public readonly ChainWriteParameters Parameters;
         public ExtendChainEvent(ChainWriteParameters parameters)
         {
            Parameters = parameters;
         }
      }

      protected class ExtendFlushEvent : ChainEvent
      {
      }

      /// <summary>
      /// Carries the original request together with an untyped block object; ProcessExtendValidate
      /// accepts it only in ExtendRequestState.
      /// </summary>
      protected class ExtendValidateEvent : ChainEvent
      {
         public readonly ExtendChainEvent E;
         public readonly object Block;
         public ExtendValidateEvent(ExtendChainEvent e, object block)
         {
            E = e;
            Block = block;
         }
      }

      protected class ExtendRetryEvent : ChainEvent
      {
         public readonly ExtendValidateEvent E;
         public ExtendRetryEvent(ExtendValidateEvent e)
         {
            E = e;
         }
      }

      protected class ExtendFailedEvent : ExtendEvent
      {
         public ExtendFailedEvent(ChainWriteParameters parameters, object block) : base(parameters)
         {
         }
      }

      protected class ExtendSuccessEvent : ChainEvent
      {
      }

      protected class ErrorEvent : ChainEvent
      {
         public readonly Exception Error;
         public ErrorEvent(Exception error)
         {
            Error = error;
         }
      }

      //  NESTED ---
      //
      protected class BlockReport
      {
         public readonly long Sequence;
         public readonly byte[] PreviousBlockKey;
         public readonly byte[] BlockKey;
         public readonly byte[] ContentKey;
         public readonly object ContentLocator;
         public readonly string ContentType;
         public readonly DateTime InsertTime;
         /// <summary>
         /// Keys arrive as raw byte arrays and ContentType as a MIME string;
         /// ConvertToChainBlockInfo wraps the keys in SessionIdentifier and resolves the MIME
         /// string through Target.
         /// </summary>
         public BlockReport(
            long sequence, 
            byte[] prevkey, 
            byte[] blockkey,
            byte[] contentkey,
            object locator, 
            string contenttype, 
            DateTime inserttime)
         {
            Sequence = sequence;
            PreviousBlockKey = prevkey;
            BlockKey = blockkey;
            ContentKey = contentkey;
            ContentLocator = locator;
            ContentType = contenttype;
            InsertTime = inserttime;
         }
      }

      //  DIAGNOSTICS and TRACE ---
      //
      protected bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(ChainEventsTraceFlag));
      /// <summary>
      /// Both flags are checked on every access, so turning tracing on or off takes effect
      /// immediately.
      /// </summary>
      protected bool ShowRead => ClassTrace.IsTraceEnabled(typeof(ChainReadTraceFlag));

      /// <summary>
      /// With Conditional("VERBOSE"), calls to Trace, including building their message argument,
      /// are dropped unless the calling code is compiled with VERBOSE defined.
      /// </summary>
      [Conditional("VERBOSE")]
      protected void Trace(string message) => Log.Debug("[{0,-30}] {1}", this, message);

      /// <summary>
      /// Unlike Trace, this logs the message without the handle prefix and is always compiled in.
      /// </summary>
      protected void Warning(string message) => Log.Warning("{0}", message);
   }
}
