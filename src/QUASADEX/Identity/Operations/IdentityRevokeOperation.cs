/*
 * Builds one qualifier per anchor and sends one catalog detach command per anchor through the
 * target, gathering each detach result collection. WithNode must run before Execute, since it
 * stores the command and sets the actor. The journal is closed with either a summary or an error
 * log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Identity;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;

namespace QUASADEX.Identity.Operations
{
    /// <summary>
    /// IDENTITY REVOKE: withdraws from the default catalog what the principal published under the
    /// given labels; without labels, the principal's own certificate publication (the reverse of
    /// IDENTITY PUBLISH with no elements). Only the principal's own attachments are detached.
    /// </summary>
    public class IdentityRevokeOperation : StandardOperation
    {
        private IdentityRevokeCommand _node;

        public override bool UseDefaultIdentity => true;

        public IdentityRevokeOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal) 
        { 
        
        }

        public IdentityRevokeOperation WithNode(IdentityRevokeCommand node)
        {
            _node = node;
            SetActor(node.Principal);
            return this;
        }

        public object[] Execute()
        {
            var verbose = ShowVerbose;
            var log = Log.CreateDebug().WithHeader("M2161-70: identity revoke ...");
            var results = new List<object>();

            CreateJournal();
            try
            {
                var actor = ActorRequired;

                foreach (var anchor in ValidateAnchors(actor))
                {
                    Journal.Write("Anchor", anchor);
                    Target.ExecuteExtract(out CatalogDetachResultCollection detached, new CatalogDetachCommand { Actor = actor, Anchor = anchor });
                    results.Add(detached);
                }
                // The count is of anchors, one result collection each, so two labels report
                // "revoked 2 publication(s)".
                log = log.WithHeader("M2161-70: identity {0} revoked {1} publication(s).", actor.Name.Quote(), results.Count);
            }
            catch (Exception e)
            {
                // Forcing verbose makes EndJournal in the finally block emit the error log, and
                // the exception is then rethrown unchanged.
                verbose = true;
                log = log.WithSeverity(LogSeverity.Error).WithHeader("E2161-71: identity revoke failed:\n{0}", e.ToSummaryString()).WithExceptionData(e);
                throw;
            }
            finally
            {
                EndJournal(log, verbose);
            }
            return results.ToArray();
        }

        private IEnumerable<IQualifier> ValidateAnchors(IPrincipalHandle actor)
        {
            if (!_node.Items.Any())
            {
                // With no items, the single anchor is the certificate keyword built from the
                // principal's qualified name and key ID.
                return new[] { QualifierFactory.CreatePrincipalCertificateKeyword(actor.QualifiedName, actor.KeyID) };
            }
            // ToList runs every conversion now, so a label that fails to convert throws before any
            // detach is sent.
            return _node.Items.Select(e => QualifierConverter.TranslateToQualifier(EC, ExpressionConverter.ConvertToString(EC, e))).ToList();
        }
    }
}
