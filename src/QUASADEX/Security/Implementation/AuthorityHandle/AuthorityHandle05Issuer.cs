/*
 * Issues implicit certificates away from the event-processing thread. ProcessIssueCertificate
 * starts a task that builds a chain with this authority's own entry first and the subscriber's
 * entry second. The task serializes the subscriber entry together with its constraints and asks
 * the ECIC service for the issuing result. Results return to the state machine only through queued
 * events: a ReportEvent on success, and a ProtocolCompleteEvent in every case, which completes the
 * waiting request with any captured error.
 */
namespace QUASADEX.Security.Implementation.AuthorityHandle
{
    using System;
    using System.Threading.Tasks;
    using QUASADEX.Interfaces;
    using Common;
    using global::Security;
    using global::Security.ECIC.Elements;
    using global::Security.ECIC;
    using QUASADEX.Commands.Security.Report;
    using global::Security.Interfaces.KeyStores;
    using global::Security.Interfaces.Certificates;
    using QUASADEX.Extensions;
    using QUASADEX.Commands.Identifiers;
    using global::Security.Extensions;

    internal abstract class AuthorityHandle05Issuer : AuthorityHandle04AssetQuery
    {
        protected AuthorityHandle05Issuer(IExecutionTarget et) : base(et)
        {
        }

        protected override void ProcessIssueCertificate(IssueCertificateEvent e)
        {
            // The work runs on a separate task so the handler returns at once; its results come
            // back only through QueueEvent.
            var task = new Task(() => IssuerCertificateWork(e));
            task.Start();
        }

        private void IssuerCertificateWork(IssueCertificateEvent e)
        {
            Exception  error = null;
            try
            {
                var when = UniqueTimeSource.GetUniqueTime();
                var keystore = Identity.GetService<IKeyStoreLoad>();
                var keys = Identity.GetService<IECIC>();
                string upn = e.Name;
                Key authPublic = Identity.GetPublicKey();
                Key ccpublic = keystore.Import(e.CCKey);
                // BeginCertificate produces the instance key, whose raw data becomes the
                // subscriber entry's Gamma, and a secret that IssueCertificate consumes later.
                keys.BeginCertificate(ccpublic, out Key instance, out Key instancesecret);
                var cert = PrepareCertificate();
                ImplicitCertificate entry = new ImplicitCertificate
                {
                    UPN = upn,
                    Gamma = instance.RawData,
                };
                // Constraints are filled in before the entry is encoded, so everything that
                // overrides add is included in the binding data.
                PopulateConstraints(entry, e);
                cert.AddChainEntry(entry);
                byte[] content = (new ECICBindingDataSerializer()).EncodeBindingData(entry, ConstraintSigners.Both);
                e.SResult = keys.IssueCertificate(content, instancesecret, authPublic);
                e.Certificate = cert;
                QueueEvent(new ReportEvent(new AuthorityIssueReport(upn, cert) { TimeStamp = when, Severity = Common.LogSeverity.Information }));
            }
            catch (Exception exception)
            {
                error = exception;
            }
            // This is queued after the try/catch, so the waiter is completed whether or not
            // issuance threw; error stays null on success.
            QueueEvent(new ProtocolCompleteEvent(e, error));
        }

        /// <summary>
        /// Builds the head of the chain from this authority's own UPN and public key; the
        /// subscriber entry is appended after it.
        /// </summary>
        private IECICertificateTemplate PrepareCertificate()
        {
            var fact = new ECICertificateFactory();
            var cert = fact.CreateNew();
            ImplicitCertificate entry = new ImplicitCertificate();
            entry.UPN = this.Identity.Certificate.UPN;
            entry.Gamma = this.Identity.GetPublicKey().RawData;
            cert.AddChainEntry(entry);
            return cert;
        }
    }
}
