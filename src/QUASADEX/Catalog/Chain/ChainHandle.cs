/*
 * Drives a chain of blocks as an event-driven state machine. Public calls queue events, and most
 * handlers act only in the state that expects them. A queued OpenEvent leads, once the handle is
 * in OpeningState, to anchor validation, then HeadState, then SynchronizedState, and any error
 * moves to FailedState. Read and Write queue events and wait for them. Blocks reported by
 * subclasses are kept by sequence number under _lockblocks. Block content goes through Put,
 * Protect and UnProtect, using retention settings built once and any protection applied while
 * opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CommonIO = System.IO;
using Common;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Operations;
using QUASADEX.Commands;
using QUASADEX.Commands.Chain;
using QUASADEX.Exceptions;
using QUASADEX.StereoTypes;
using QUASADEX.Catalog.Implementation.ChainHandle;
using Cube.Interface;
using Security.Interfaces;

namespace QUASADEX.Catalog.Chain
{
	internal abstract class ChainHandle
		: ChainHandle0Z
	{

		/// <summary>
		/// Reported blocks are ordered by sequence, so LastBlock is the highest sequence.
		/// SortedList.Add throws if a sequence is reported twice.
		/// </summary>
		private readonly SortedList<long,BlockReport>
			_blocks
		;

		private readonly Lazy<RetentionParameters>
			_retentionParameters
		;

		private ISecurityStreamProtection
			_protection
		;

		private readonly object
			_lockblocks
		;

		public readonly IPrincipalHandle
			Actor
		;

		//

		protected ISecurityStreamProtection Protection
		{
			get { return _protection; }
		}

		//

		protected BlockReport LastBlock
		{
			get { return _blocks.Values.LastOrDefault(); }
		}

		//

		protected RetentionParameters Retention
		{
			get { return _retentionParameters.Value; }
		}

		//

		public ChainHandle(
			IPrincipalHandle	actor
			)
			: base(
					actor.Target
				)
		{
			Actor = actor;

			_lockblocks = new object();

			_blocks = new SortedList<long, BlockReport>();

			// Retention settings are built on first use through the overridable
			// GetRetentionParameters and are then reused by both Put overloads.
			_retentionParameters = new Lazy<RetentionParameters> (
				GetRetentionParameters
				);

			// Each event type goes to one handler. Handlers that check state report an event that
			// arrives in an unexpected state as unhandled.
			AddHandler<OpenEvent>(
				ProcessOpen
				);

			AddHandler<QueryAnchorEvent>(
				ProcessQueryAnchor
				);

			AddHandler<AnchorValidatedEvent>(
				ProcessAnchorValidated
				);

			AddHandler<ReadSynchronousEvent>(
				ProcessRead
				);

			AddHandler<ReadNextEvent>(
				ProcessReadNext
				);

			AddHandler<ChainSynchronizedEvent>(
				ProcessChainSynchronized
				);

			AddHandler<ExtendChainEvent>(
				ProcessExtendChain
				);

			AddHandler<ExtendValidateEvent>(
				ProcessExtendValidate
				);

			AddHandler<ExtendSuccessEvent>(
				ProcessExtendSuccess
				);

			AddHandler<ProtectionApplyEvent>(
				ProcessProtectionApply
				);

			AddHandler<ErrorEvent>(
				ProcessError
				);
		}

		//

		protected override void ProcessChainSynchronized(ChainSynchronizedEvent e)
		{
			// acquire head on first sync.
			if (State is HeadState)
			{
				// A later sync while synchronized or extending keeps the state, and a sync in any
				// other state is reported.
				SetState(new SynchronizedState());

				return;
			}

			// hold on subsequent sync.
			if (State is SynchronizedState || State is ExtendingState)
				return;

			ReportUnhandledEvent(e);
		}

		private void ProcessAnchorValidated(AnchorValidatedEvent e)
		{
			if (State is OpeningState)
			{
				SetState(new HeadState());

				return;
			}

			ReportUnhandledEvent(e);
		}

		private void ProcessQueryAnchor(QueryAnchorEvent e)
		{
			if (State is OpeningState)
			{
				ValidateAnchor();

				return;
			}

			ReportUnhandledEvent(e);
		}

		private void ProcessProtectionApply(ProtectionApplyEvent e)
		{
			// Protection can only be set before the anchor is validated. If it is never set,
			// Protect and UnProtect pass streams through unchanged.
			if (State is OpeningState)
				_protection = e.Protection;
			else
				ReportUnhandledEvent(e);
		}

		private void ProcessError(ErrorEvent e)
		{
			// Any error ends in FailedState whatever the current state. Only errors other than
			// AnchorSecurityUnavailableException are also logged.
			var av = e.Error as AnchorSecurityUnavailableException;

			if (av == null)
				Warning("E2839-07: chain [" + this + "] error [" + e.Error.GetType().Name + "] event:\n" + e.Error.ToSummaryString());

			SetState(
				new FailedState(e.Error)
				);
		}

		public void Open(ICubeStorage catalog)
		{
			var e = QueueEvent(
				new OpenEvent(catalog)
				);
				
			e.WaitAndValidate();
		}

		public override byte[] Put(Stream content, out StreamLocator locator)
		{
			// Writes through a storage write operation created for the catalog. The out locator
			// comes from the write, while the returned digest is the plain locator's.
			var r = ObjectFactory.CreateInstance<
					IStorageWriteOperation
					>(
						Catalog
					)
				.WithRetention(
						Retention
					)
				.WriteStream(
						content
					);

			locator = r.Locator;

			return r.PlainLocator.Digest;
		}

		public override Stream GetContent(ChainBlockInfo info)
		{
			return ObjectFactory.CreateInstance
					<IStorageReadOperation>(
						Catalog
					)
				.ReadStream(
						(StreamLocator)info.Locator,
						info.ContentKey.Data
				);
		}

		public override ChainBlockCollection Read(ChainReadParameters parameters)
		{
			// sync current block state.
			QueueEvent(new ReadSynchronousEvent())
				.WaitAndValidate();

			var cbc = new ChainBlockCollection();
			var count = parameters.Count;
			
			// A Count of zero means no limit. For example, Position 10 with Count 0 returns every
			// block from the eleventh onward.
			count = count == 0 ? int.MaxValue : count;

			lock (_lockblocks)
			{
				// The blocks are converted and copied into an array while the lock is held, so a
				// later ReportBlock does not change the returned collection.
				cbc.Blocks = _blocks
					.Skip((int)parameters.Position)
					.Take((int)count)
					.Select(ConvertToChainBlockInfo)
					.ToArray();
			}

			return cbc;
		}

		public override void Write(ChainWriteParameters parameters)
		{
			// request async chain read.
			QueueEvent(new ReadNextEvent());

			// The ReadNextEvent is queued ahead of the extension without being awaited, and only
			// the extension is waited on.
			var e = QueueEvent(
						new ExtendChainEvent(
								parameters
							)
					);

			e.WaitAndValidate();
		}

		public override StereoType GetKind()
		{
			return new ChainStereoType();
		}

		protected override void OnStateChanged(ChainState sold, ChainState snew)
		{
			base.OnStateChanged(sold, snew);

			// start synchronization.
			if (snew is OpeningState)
			{
				// Entering OpeningState starts anchor validation. Its AnchorValidatedEvent then
				// moves the handle to HeadState.
				QueueEvent(
					new QueryAnchorEvent()
					);

				return;
			}

			// dispatch any outstanding requests.
			if (State is SynchronizedState)
				CompletePendingReaders(null);
		}
		/// <summary>
		/// Subclasses can override this to change retention, and the default uses the ChainContent
		/// policy class.
		/// </summary>
		protected virtual RetentionParameters GetRetentionParameters()
		{
			return new RetentionParameters
			{
				PolicyClass = RetentionPolicyClass.ChainContent,
			};
		}

		protected void ReportBlock(BlockReport e)
		{
			lock (_lockblocks)
				_blocks.Add(e.Sequence, e);
		}

		protected byte[] Put(Stream barecontent)
		{
			// Unlike the public Put, this stores the content through the provider and returns the
			// provider's key.
			return Provider.Put(barecontent, Retention);
		}

		protected Stream Protect(Stream content)
		{
			return	_protection == null
					? content
					: _protection.Protect(content)
				;
		}

		protected Stream UnProtect(Stream content)
		{
			return	_protection == null
					? content
					: _protection.UnProtect(content)
				;
		}
	}
}
