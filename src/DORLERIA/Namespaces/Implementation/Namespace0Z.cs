/*
 * Top of the namespace layer chain, exposing the public write and read entry points and the root
 * callbacks. Write passes the change set through OnBeforeWriteChangeSet and adds its elements
 * inside a WriteContextRoot. It then raises inserted and notification events and starts the
 * content transfer, whose callback freezes the output and raises completion. Read builds a
 * QueryContext, finds the namespace node for the requested path and fills a new change set that it
 * freezes. BeforeWriteChange raises attribute events and schedules transfers for directed stream
 * content.
 */
using DORLERIA.Changes;
using DORLERIA.Diagnostics;
using DORLERIA.Interfaces;
using DORLERIA.Repositories;
using DORLERIA.Streams;
using DORLERIA.Validation;
using Common;
using System;
using System.IO;

namespace DORLERIA.Namespaces.Implementation
{
    public abstract class Namespace0Z : Namespace06RepositoryStatus, INamespace, INamespaceIO, INamespaceWithURI, INamespaceWithLabel, INamespaceWithRepository, IRootNamespace, INamespaceEvents
    {
        /// <summary>Controls whether write operations automatically stream content into the repository.</summary>
        public bool NoCopyToRepository { get; set; }

        public string Label { get; private set; }
        /// <summary>
        /// The URI combines the concrete type name with LocalIndex, so two instances of one type
        /// differ only by that index.
        /// </summary>
        public virtual string URI { get => $"dorleria:namespace:implementation:{this.GetType().Name}:{LocalIndex}"; }

        public ChangeSet Write(ChangeSet cset, WriteOptions options = null)
        {
            ChangeSet output;

            cset = OnBeforeWriteChangeSet(cset);

            // AsyncTransfer defaults to false when the options or the flag are absent; it is
            // passed to Transfer along with the callback that freezes the output and raises
            // completion.
            bool async = options?.AsyncTransfer ?? false;

            using (var wc = new WriteContextRoot(this, cset, options))
            {
                AddElements(wc);
                options?.OnElementsAdded?.Invoke();

                // Inserted events fire after all elements are added and before content transfer
                // starts.
                output = wc.OutputChangeSet;
                TriggerInserted(output);
                TriggerNotifications(wc);

                Transfer(wc, async, (s, e) =>
                {
                    output.Freeze();
                    TriggerCompleted(output);
                    options?.OnTransferCompleted?.Invoke();
                });
            }

            return output;
        }

        public ChangeSet Read(ReadOptions sarg = null)
        {
            // Null options become defaults with an empty path.
            sarg = sarg ?? new ReadOptions();
            var cset = new ChangeSet();
            cset.Repository = Repository;
            cset.ChangeTime = UniqueTimeSource.GetUniqueTime();

            var query = new QueryContext(this, sarg);
            var node = GetDescendantNamespace(query, 0);
            // Returns null rather than an empty set when no namespace node matches the path;
            // helpers such as GetStats handle this with null checks.
            if (node == null)
            {
                return null;
            }

            // IncludeSelf reads the entry at the path itself; otherwise only the elements below it
            // are read.
            if (sarg.IncludeSelf)
            {
                node.ReadElement(query, null, null, 0, cset);
            }
            else
            {
                node.ReadElements(query, 0, cset);
            }

            cset.Freeze();

            return cset;
        }

        void IRootNamespace.TriggerInserted(ChangeSet output) => TriggerInserted(output);
        void IRootNamespace.TriggerCompleted(ChangeSet output) => TriggerCompleted(output);
        void IRootNamespace.BeforeWriteChange(IWriteContext argument)
        {
            var wc = (WriteContext)argument;
            var change = wc.OutputChange;
            // A replaced attribute file raises AttributeSet, and a deleted entry whose name is a
            // valid attribute name raises the delete event; both happen before the change's
            // content is handled.
            if (change.Kind == Template.AttributeFile && change.Disposition == ChangeDisposition.Replace)
            {
                TriggerAttributeInsert(wc.Path, change);
            }
            else if (change.Kind == Template.Deleted &&
                FileNameValidator.IsValidAttributeName(change.Name))
            {
                TriggerAttributeDelete(wc.Path, change);
            }

            // Directed content without a repository gets the namespace's repository, then its
            // digest is computed and its transfer scheduled; undirected stream content throws.
            if (change.Content is IDirectedStreamContent fsc)
            {
                if (fsc.SelectedRepository == null && Repository != null)
                {
                    fsc.SetSelectedRepository(Repository);
                }

                fsc.CalculateDigest();
                wc.ScheduleTransfer(fsc);
            }
            else if (change.Content is IStreamContent)
            {
                throw new InvalidOperationException($"E2320-06: [{this}] unexpected stream content [{change.Content}], expected directed content.");
            }
        }

        /// <summary>
        /// Sets the Label that GetID returns for namespaces implementing INamespaceWithLabel.
        /// </summary>
        public void SetID(string id) { Label = id; }

        public event NamespaceEventHandler ManifestChanged
        {
            add { }
            remove { }
        }

        protected override void Transfer(StreamContentTransfer transfer) => throw new System.NotSupportedException();

        protected virtual ChangeSet OnBeforeWriteChangeSet(ChangeSet cset) => cset;
    }
}
