using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common;
using DORLERIA.Changes;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
using DORLERIA.Streams;

namespace DORLERIA.Namespaces.Implementation
{
    /// <summary>
    /// Writes change sets into the namespace tree, reports what they did, and transfers the stream
    /// contents they bring to the repositories that take them, one block of transfers per write.
    /// </summary>
    public abstract class Namespace03ChangeSets : Namespace00Abstract
    {
        private readonly object _treelock = new object();
        private readonly List<TransferState> _blocks = new List<TransferState>();
        private long _inserted;
        private long _completed;

        public override object Repository { get; set; }
        public override long InsertedCount => Interlocked.Read(ref _inserted);
        public override long CompletedCount => Interlocked.Read(ref _completed);

        public event NamespaceEventHandler Inserted;
        public event NamespaceEventHandler Completed;

        protected Namespace03ChangeSets()
        {
            AddHandler<BlockStartEvent>(ProcessBlockStart);
            AddHandler<TransferItemEvent>(ProcessTransferItem);
            AddHandler<BlockCompleteEvent>(ProcessBlockComplete);
            AddHandler<InquiryTransferStatusEvent>(ProcessInquiryTransferStatus);
            AddHandler<ErrorEvent>(e => Warning($"W3584-32: namespace [{this}] error.", e.Error));
            AddHandler<ShutdownEvent>(ProcessShutdown);
            AddHandler<CloseEvent>(ProcessClose);
            AddHandler<ValidateUnloadEvent>(ProcessValidateUnload);
        }

        //============================================================================
        // Writing: each input change is merged into the node of its name.

        private protected void AddElements(WriteContext root)
        {
            lock (_treelock)
            {
                AddElements(this, root);
            }
        }

        private void AddElements(Namespace node, WriteContext parent)
        {
            foreach (var c in parent.Input.Elements)
            {
                using (var wc = new WriteContext(parent, c))
                {
                    AddElement(node, wc);
                }
            }
        }

        /// <summary>
        /// A delete of nothing is ineffective; a change of another kind or content replaces the node;
        /// a container of the same kind takes its elements.
        /// </summary>
        private void AddElement(Namespace node, WriteContext wc)
        {
            var input = wc.InputChange;
            var existing = node.GetChild(wc.Name);
            var r = StampChangeTime(input.R, wc);

            if (input.Kind == Template.delete)
            {
                if (existing == null || existing.IsDeleted)
                {
                    if (wc.Options.IgnoreIneffectiveDeletes)
                        wc.DiscardOutput();
                    return;
                }

                wc.UpdateOutput(r, ChangeDisposition.Removed);
                (this as IRootNamespace)?.BeforeWriteChange(wc);
                node.SetChild(wc.Name, r);
                return;
            }

            if (input.Kind == Template.any)
            {
                // A path element: it leads to the node of its name, made a directory if missing.
                if (existing == null || existing.IsDeleted)
                {
                    r = r.WithKind(Template.directory);
                    wc.UpdateOutput(r, ChangeDisposition.Replace);
                    (this as IRootNamespace)?.BeforeWriteChange(wc);
                    existing = node.SetChild(wc.Name, r);
                }

                AddElements(existing, wc);
                return;
            }

            var same = existing != null && !existing.IsDeleted && existing.R.Kind == input.Kind &&
                (input.Kind.IsContainer() || IsSameContent(existing.R.Content, input.Content));
            if (!same)
            {
                wc.UpdateOutput(r, ChangeDisposition.Replace);
                (this as IRootNamespace)?.BeforeWriteChange(wc);
                existing = node.SetChild(wc.Name, r);
            }

            if (input.Kind.IsContainer())
            {
                AddElements(existing, wc);
            }
        }

        private static bool IsSameContent(object a, object b)
        {
            if (a is IStreamContent sa && b is IStreamContent sb)
                return sa.OriginalDigest != null && new ByteArrayComparer().Equals(sa.OriginalDigest, sb.OriginalDigest);
            return Equals(a, b);
        }

        /// <summary>
        /// A change without a time takes the change set's; with ForceChangeSetChangeTime every change does.
        /// </summary>
        private static ChangeRadical StampChangeTime(ChangeRadical r, WriteContext wc)
        {
            if (wc.Options.ForceChangeSetChangeTime || !r.ChangeTime.HasValue)
                r = r.WithChangeTime(wc.OutputChangeSet.ChangeTime);
            return r;
        }

        internal virtual void TriggerNotifications(WriteContext root) { }

        protected void TriggerInserted(ChangeSet output)
        {
            Interlocked.Increment(ref _inserted);
            Trace(ShowChangeSet, "change set inserted", output);
            Inserted?.Invoke(this, new NamespaceEventArgs(NamespaceEventCode.Inserted, output));
        }

        protected void TriggerCompleted(ChangeSet output)
        {
            Interlocked.Increment(ref _completed);
            OnChangeSetCompleted(output);
            Completed?.Invoke(this, new NamespaceEventArgs(NamespaceEventCode.Completed, output));
        }

        //============================================================================
        // Transfers: a write's transfers form one block; the block completes when all have run.

        /// <summary>
        /// Without async the caller waits for the block; completed runs when the block is done.
        /// </summary>
        private protected void Transfer(WriteContextRoot wc, bool async, EventHandler completed)
        {
            var e = QueueEvent(new WriteBlockStartEvent(wc, completed));
            if (!async)
            {
                e.WaitAndValidate();
            }
        }

        /// <summary>
        /// By default a transfer goes to this namespace's repository, if it has one.
        /// </summary>
        protected virtual IEnumerable<object> QueryTransferDestinations(StreamContentTransfer transfer)
        {
            if (Repository != null)
                yield return Repository;
        }

        private void ProcessBlockStart(BlockStartEvent e)
        {
            var block = new TransferState(e);
            _blocks.Add(block);
            var notransfer = ((WriteContext)e.Write).Options.NoTransfer;
            foreach (var t in e.Write.Transfers)
            {
                var destinations = notransfer ? new object[0] : QueryTransferDestinations(t).Where(d => d != null).ToArray();
                t.SetDestinations(destinations);
                if (destinations.Length == 0)
                {
                    t.SetIneffective();
                    continue;
                }

                var item = new TransferItemEvent(block, t);
                Task.Run(() => RunTransfer(item));
            }

            if (block.Count == 0)
            {
                QueueEvent(new BlockCompleteEvent(block));
            }
        }

        /// <summary>
        /// Runs off the event thread: the content is read from its source and written to each
        /// destination; the outcome is queued back.
        /// </summary>
        private void RunTransfer(TransferItemEvent item)
        {
            var t = item.Transfer;
            try
            {
                foreach (var destination in t.Destinations)
                {
                    var sc = t.GetEffectiveStreamContent(t.SourceContent);
                    Trace(ShowStreamTransfer, "transfer " + t + " to [" + destination + "] ...");
                    using (var stream = ReadContent(sc, t.SourceRepository))
                    {
                        t.SetResult(WriteContent(stream, sc, destination, t.TC, t.SourceContent));
                    }
                }
            }
            catch (Exception x)
            {
                item.Error = x;
                t.SetIneffective();
            }

            QueueEvent(item);
        }

        private void ProcessTransferItem(TransferItemEvent e)
        {
            if (e.Error != null)
            {
                Warning($"W3584-33: namespace [{this}] transfer {e.Transfer} failed.", e.Error);
                e.Block.AddError(e.Error);
            }

            e.Block.Release(e);
            if (e.Block.Count == 0)
            {
                QueueEvent(new BlockCompleteEvent(e.Block));
            }
        }

        private void ProcessBlockComplete(BlockCompleteEvent e)
        {
            _blocks.Remove((TransferState)e.Block);
            var start = e.Block.E;
            Exception error = e.Block.HasErrors ? new AggregateException(e.Block.Errors) : null;
            try
            {
                (start as WriteBlockStartEvent)?.Completed?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception x)
            {
                error = error ?? x;
            }

            start.Complete(error);
            if (State is Closing)
            {
                QueueEvent(new ValidateUnloadEvent());
            }
        }

        private void ProcessInquiryTransferStatus(InquiryTransferStatusEvent e)
        {
            e.ActiveBlocks = _blocks.Count;
            e.ActiveItems = _blocks.Sum(b => b.Count);
            e.ActiveBytes = _blocks.Sum(b => b.Bytes);
            e.Complete();
        }

        //============================================================================
        // Closing: the namespace unloads once no transfer is running and the layers agree.

        protected override void ProcessShutdown(ShutdownEvent e) => ProcessClose(new CloseEvent());

        protected override void ProcessClose(CloseEvent e)
        {
            if (State is Closing || State is Final)
                return;
            SetState(new Closing());
            OnClose();
            QueueEvent(new ValidateUnloadEvent());
        }

        private void ProcessValidateUnload(ValidateUnloadEvent e)
        {
            var reasons = new List<string>();
            if (_blocks.Any())
                reasons.Add("Transferring(" + _blocks.Count + ")");
            if (OnCanUnload(reasons) && reasons.Count == 0 && State is Closing)
            {
                SetState(new Final());
                OnFinal();
            }
            else
            {
                Trace(ShowState, "unload waits for " + string.Join(", ", reasons));
            }
        }

        //===================================
        private sealed class WriteBlockStartEvent : BlockStartEvent
        {
            public readonly EventHandler Completed;
            public WriteBlockStartEvent(IWriteContextRoot write, EventHandler completed) : base(write) { Completed = completed; }
        }

        private sealed class TransferItemEvent : OutstandingBlockEvent
        {
            public readonly StreamContentTransfer Transfer;
            public Exception Error;
            public override long ContentBytes => Transfer.SourceContent.FileSize ?? 0;
            public TransferItemEvent(ITransferState block, StreamContentTransfer transfer) : base(block) { Transfer = transfer; }
        }

        private sealed class TransferState : ITransferState
        {
            private readonly HashSet<OutstandingBlockEvent> _outstanding = new HashSet<OutstandingBlockEvent>();
            private readonly List<Exception> _errors = new List<Exception>();

            public TransferState(BlockStartEvent e) { E = e; }

            public BlockStartEvent E { get; }
            public bool HasErrors => _errors.Any();
            public IEnumerable<Exception> Errors => _errors;
            public int Count { get { lock (_outstanding) return _outstanding.Count; } }
            public long Bytes { get { lock (_outstanding) return _outstanding.Sum(o => o.ContentBytes); } }
            public void AddOutstanding(OutstandingBlockEvent what) { lock (_outstanding) _outstanding.Add(what); }
            public void AddError(Exception error) => _errors.Add(error);
            public void Release(OutstandingBlockEvent what) { lock (_outstanding) _outstanding.Remove(what); }
        }
    }
}
