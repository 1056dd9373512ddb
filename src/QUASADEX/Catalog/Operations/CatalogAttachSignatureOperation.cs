/*
 * Signs the catalog entries that a query returns by sending one attachment write per entry.
 * WithNode stores the command and sets its actor. Execute runs the command's query against Target
 * and collects each returned item header into a pending list. It fails if that list is empty.
 * Otherwise it sends a CatalogAttachWriteCommand for each pending item and gathers every returned
 * result item into one combined CatalogAttachResult. Both lists are held on the instance and are
 * not cleared between Execute calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using Common;
using QUASADEX.Extensions;

namespace QUASADEX.Catalog.Operations
{
    internal class CatalogAttachSignatureOperation : CatalogOperation
    {
        /// <summary>
        /// Create signature operation.
        /// </summary>
        public CatalogAttachSignatureOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
            // Holds the items accepted from the query, in query order. Execute sends one write for
            // each of them.
            _tobecosigned = new List<CatalogResultItemHeader>();
            _resultitems = new List<CatalogAttachResultItem>();
        }
        
        /// <summary>
        /// Accepts a attachment sign node.
        /// </summary>
        public CatalogAttachSignatureOperation WithNode(CatalogAttachSignatureCommand node)
        {
            _node = node;
            SetActor(_node.Actor);
            return this;
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        public CatalogAttachResult Execute()
        {
            try
            {
                // Query must run first, because it fills the pending list that the emptiness check
                // and the write loop read.
                Query();

                // An empty query result, or one where every item is rejected, throws E2328-24
                // before any write is sent.
                if (_tobecosigned.Any() == false)
                {
                    throw new InvalidOperationException("E2328-24: operation [" + this + "] did not find anything to be signed.");
                }
                
                foreach (var item in _tobecosigned)
                {
                    // One write command is sent per selected item, using the default fixed-attachment signature type;
                    // results from all writes are collected in order.
                    Target.ExecuteExtract(out CatalogAttachResult result, 
                        new CatalogAttachWriteCommand
                        {
                            Actor = ActorRequired,
                            Anchor = item.Anchor,
                            Content = item.ContentKey,
                            ContentType = item.ContentType,
                            SignatureType = (int) Cube.Interface.SignatureType.DefaultFixedAttachment,
                        });
                    
                    AddResults(result);
                }

                return new CatalogAttachResult {Items = _resultitems.ToArray()};
            }
            finally 
            {
            }
        }

		private void AddResults(CatalogAttachResult itemresult)
		{
			// Copies each item of one write's result in order. For example, three writes returning
			// 1, 2 and 1 items give a combined result of 4 items.
			foreach (var item in itemresult.Items)
			{
				_resultitems.Add(item);
			}
		} 

        private void Query()
		{
			var result = Target.Execute(_node.Query);
			// Any result that is not a CatalogResultCollection throws E2328-22, and nothing is
			// queued for signing.
			if (result is CatalogResultCollection results)
				ProcessCatalogResults(results);
			else throw new ArgumentException("E2328-22: operation [" + this + "] expected catalog result, got [" + result + "].");
		}
		
		private void ProcessCatalogResults(CatalogResultCollection result)
		{
			foreach (var item in result.Items)
			{
				// ValidateResultItem returns true for every item, so each result item is queued
				// and the W2328-23 branch is not reached.
				if (ValidateResultItem(item))
				{
					AddToBeSigned(item);
				}
				else 
					Log.Warning("W2328-23: catalog result [" + item + "] was not accepted.");
			}
		}

		private void AddToBeSigned(CatalogResultItemHeader item)
		{
			_tobecosigned.Add(item);
		}
		
		private bool ValidateResultItem(CatalogResultItemHeader item)
		{
			return true;
		}

        #region Operation node methods.

        /// <summary>
        /// Set by WithNode. Query dereferences it, so Execute needs WithNode to be called first.
        /// </summary>
        private CatalogAttachSignatureCommand _node;

        #endregion
        #region Private members

        private readonly List<CatalogResultItemHeader> _tobecosigned;
        
        private readonly List<CatalogAttachResultItem> _resultitems;

        #endregion
    }
}
