/*
 * Opens one attachment handle for a catalog attach-open command. WithNode stores the command and
 * sets its catalog as the source. Execute converts the command's argument into anchor byte arrays
 * and requires exactly one anchor. It then asks ObjectFactory for an IAttachmentHandle built from
 * the catalog and that anchor. The anchors are converted lazily on first use, so WithNode must be
 * called before Execute.
 */
using System;
using System.Linq;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using System.Linq.Expressions;
using QUASADEX.Extensions;
using Common;

namespace QUASADEX.Catalog.Operations
{
    /// <summary>
    /// Opens an existing attachment node based on interface implementation.
    /// </summary>
    internal class CatalogAttachOpenOperation : CatalogOperation
    {
        #region Construction and destruction interface.

        public CatalogAttachOpenOperation(IExecutionContext ec, OperationJournalWriter journal = null) 
        : base(ec, journal)
        {
            // The conversion is deferred because it reads Node, and Node is only set by WithNode.
            // The first read of Anchors stores the converted array for this instance.
            _anchors = new Lazy<byte[][]>(ValidateAnchors);
        }

        #endregion
        #region Basic operation interface.

        public CatalogAttachOpenOperation WithNode(CatalogAttachOpenCommand node)
        {
            Node = node;
            SetSource(node.Catalog);
            return this;
        }

        public IAttachmentHandle Execute()
        {
			try
			{
                // Both zero anchors and two or more anchors throw ArgumentException. For example,
                // an argument that converts to two anchors fails with E2635-11.
                if (Anchors.Any() == false)
                {
                    throw new ArgumentException("E2635-10: single anchor required for catalog attach open.");
                }
                    
                if (Anchors.Count() > 1)
                {
                    throw new ArgumentException("E2635-11: multiple anchors not allowed in catalog attach open.");
                }

                return ObjectFactory.CreateInstance<IAttachmentHandle>(
                    Catalog, Anchors.First());
			}
			finally 
			{
			}
        }

        #endregion

		private byte[][] ValidateAnchors()
		{
			// The result is put into an array, so Any, Count and First all work on one converted
			// set of anchors.
			return AnchorConverter.ConvertToAnchorBytes(EC, Node.Argument).ToArray();
		}

        #region Properties

        /// <summary>
        /// Expose the attachment node for this operation instance.
        /// </summary>
        protected CatalogAttachOpenCommand Node { get; private set; }

        /// <summary>
        /// Anchor(s) from attachment node.
        /// </summary>
        protected byte[][] Anchors => _anchors.Value;

        #endregion
        #region Private members

        private readonly Lazy<byte[][]> _anchors;

        #endregion
    }
}
