/*
 * Turns an anchor argument into key bytes. WithNode must run first to supply the command and set
 * the actor. Execute converts the argument to an Anchor, decorates it for the actor and catalog,
 * and returns the first byte value, throwing when there is none.
 */
using System;
using System.Linq;
using QUASADEX.Anchors.Abstract;
using QUASADEX.Catalog;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Namespace.Anchors;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using Common;

namespace QUASADEX.Anchors.Operations
{
    /// <summary>
    /// Converts an anchor specification into "anchor" bytes that can be used as a key identifier.
    /// </summary>
    internal class AnchorEvaluateOperation : Abstract.AnchorOperation
    {
        private AnchorEvaluateCommand _node;
        private IStorageHandle _catalog;

        /// <summary>
        /// Resolved on first use from the command's catalog, or from the default locator when it
        /// has none, and then cached.
        /// </summary>
        protected IStorageHandle Catalog { get => (_catalog ?? (_catalog = StorageConverter.ConvertToStorageHandle(EC, _node.Catalog ?? new Commands.Storage.DefaultStorageLocator()))); }

        public AnchorEvaluateOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal) { }

        public AnchorEvaluateOperation WithNode(AnchorEvaluateCommand node) { _node = node; SetActor(node.Actor); return this; }

        /// <returns>identity, binary identifier that represents an anchor</returns>
        public byte[] Execute()
        {
            Commands.Namespace.Anchor anchor = AnchorConverter.ConvertToAnchor(EC, _node.Anchor);
            // The decoration depends on the actor and the resolved catalog, so the same argument
            // can give different bytes for different actors or catalogs.
            anchor = new AnchorPersonalizedDecorator(Actor, Catalog).Decorate(anchor);

            byte[] identity = AnchorConverter.ConvertToAnchorBytes(EC, anchor).FirstOrDefault();

            // Raised when conversion yields no bytes; the message names the decorated anchor.
            if (identity == null) throw new ArgumentException($"E2322-18: anchor [{anchor}] did not evaluate to a value.");

            return identity;
        }
    }
}
