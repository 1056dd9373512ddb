/*
 * Loads the group's manifest from the catalog whenever the group enters Loading. The search runs
 * on a pool thread and reports back with a SearchManifestResultEvent. That handler acts only in
 * Loading: it moves to Failed on an error, to Ready with a membership table built from the record,
 * or to NotFound when no record came back. The first load searches forward for the initial
 * manifest and keeps it in InitialManifest. Every load then searches backward for the current
 * manifest.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common;
using QUASADEX.Extensions;
using QUASADEX.Converter;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identity.Elements;

namespace QUASADEX.Identity.Implementation.CatalogGroup
{
    internal abstract class CatalogGroup02Catalog : CatalogGroup01State
    {
        /// <summary>
        /// Set by the first successful forward search; after that, loads skip the forward search.
        /// </summary>
        protected IPublicationRecord InitialManifest { get; private set; }

        protected CatalogGroup02Catalog(IExecutionTarget et) : base(et)
        {
            AddHandler<SearchManifestResultEvent>(ProcessSearchManifestResult);
        }

        protected override void OnStateChanged(CatalogGroupState sold, CatalogGroupState snew)
        {
            base.OnStateChanged(sold, snew);

            switch (snew)
            {
                case Loading z: 
                    // Runs off the event thread; its outcome returns only through the queued
                    // result event.
                    Task.Run(SearchManifestWork); 
                    break;
            }
        }

        private void ProcessSearchManifestResult(SearchManifestResultEvent e)
        {
            // A result that arrives after the group has left Loading, for example after closing,
            // goes to ReportUnhandledEvent and changes no state.
            if (State is Loading)
            {
                switch (e.Error)
                {
                    case Exception x:
                        SetState(new Failed(x));
                        break;

                    default:
                        switch (e.Result)
                        {
                            case IPublicationRecord p:
                                SetState(AcceptGroupManifest(p));
                                break;

                            default:
                                SetState(new NotFound());
                                break;
                        }
                        break;
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        /// <summary>
        /// Only GroupMemberDescriptor items become members. Any failure while building the table
        /// yields Failed rather than an exception.
        /// </summary>
        private CatalogGroupState AcceptGroupManifest(IPublicationRecord current)
        {
            try
            {
                var table = new Groups.MembershipTable();

                foreach (var item in current.Items.OfType<GroupMemberDescriptor>())
                {
                    table.AddMember(item);
                }

                return new Ready(current, table);
            }
            catch (Exception x)
            {
                return new Failed(x);
            }
        }

        /// <summary>
        /// Returns true when a catalog item passed the signer checks, and result holds the first
        /// such record. Because FirstOrDefault runs over SelectMany on the lazy
        /// ValidateCatalogItem, conversion stops after the first accepted item.
        /// </summary>
        private bool SearchManifest(bool forward, out IPublicationRecord result)
        {
            result = null;
            using (var ec = Target.CreateContext())
            {
                var cc = new CatalogSearchCommand().WithSource(Catalog);
                cc.Direction = forward;
                cc.Argument = Anchor;

                Target.ExecuteExtract(out CatalogResultCollection r, cc);

                Trace($"search group manifest {(forward ? "forward" : "backward")} found {r.Items.Count} record(s) ...");

                result = r.Items.OfType<Commands.Catalog.Results.CatalogResultItem>().SelectMany(ValidateCatalogItem).FirstOrDefault();

                if (result != null)
                {
                    Trace($"found group manifest publication [{result}].");
                }
            }
            return result != null;
        }

        /// <summary>
        /// Yields the item as a publication record only when QualifyManifestSigners accepts its
        /// signers, so each item gives zero or one record.
        /// </summary>
        private System.Collections.Generic.IEnumerable<IPublicationRecord> ValidateCatalogItem(Commands.Catalog.Results.CatalogResultItem argument)
        {
            using (var ec = Target.CreateContext())
            {
                var signers = CommonConverters.TrustSubjectConverter.ConvertToCollectionStatement(ec, argument);

                if (QualifyManifestSigners(signers))
                {
                    var pr = CommonConverters.PublicationConverter.ConvertToPublicationRecord(ec, argument, null);
                    yield return pr;
                }
            }
        }

        /// <summary>
        /// Outcomes: with no initial manifest, pc and error stay null, which the handler turns into
        /// NotFound. An initial manifest without a current one throws, which becomes Failed. When
        /// both are found, the group becomes Ready with the current record. Each path through the
        /// try queues one result event.
        /// </summary>
        private void SearchManifestWork()
        {
            Exception error = null;
            IPublicationRecord pn = null;
            IPublicationRecord pc = null;

            try
            {
                ValidateEventProcessing(false);

                if (InitialManifest == null)
                {
                    if (SearchManifest(true, out pn))
                    {
                        InitialManifest = pn;
                        RegisterSecurity(pn, RegisterSecurityDisposition.InitialManifest);
                    }
                    else
                    { 
                    }
                }

                if (InitialManifest is IPublicationRecord pi)
                {
                    if (SearchManifest(false, out pc))
                    {
                        RegisterSecurity(pc, RegisterSecurityDisposition.CurrentManifest);
                    }
                    else
                    {
                        throw new PublicationNotFoundException("E3184-26: catalog group current manifest was not found.");
                    }
                }
                else
                {
                }
            }
            catch (Exception x)
            {
                error = x;
            }

            QueueEvent(new SearchManifestResultEvent(pc, error));
        }
    }
}
