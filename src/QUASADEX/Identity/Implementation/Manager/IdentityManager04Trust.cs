/*
 * Owns the manager's global trust collection and supplies it with domain evidence on demand. The
 * collection is created lazily on first use of Trust, with a name built from the target
 * identifier, and is hooked to OnEvidenceRequired. When evidence is requested, the handler finds a
 * domain name from the intent or the subject. It resolves that domain without waiting and attaches
 * the domain handle to the subject principal as its trust. It then reports a
 * ContextChangedStatement. Failures end up as warnings and add no result.
 */
using System;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Notifications;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using Common;

namespace QUASADEX.Identity.Implementation.Manager
{
    abstract class IdentityManager04Trust : IdentityManager03Inquiry
    {
        /// <summary>
        /// Lazy in its default mode runs CreateTrustCollection at most once, even when Trust is
        /// first read from several threads.
        /// </summary>
        private readonly Lazy<ITrustCollection> _trust;
        public sealed override ITrustCollection Trust => _trust.Value;

        public IdentityManager04Trust(IExecutionTarget et) : base(et)
        {
            _trust = new Lazy<ITrustCollection>(CreateTrustCollection);
        }
        public void SetTrust(ITrustCollection c)
        {
            // Reading Trust here may create the collection; a trace line is written only when
            // AddCascade returns true.
            if(Trust.AddCascade(c)) Trace("added trust list "+c.URI.Quote()+".");
        }
        private ITrustCollection CreateTrustCollection()
        {
            var c = new TrustCollection(this,"tc:"+((BinaryIdentifier)Target.TargetIdentifier).Data.To7String()+":global").WithGroup(TrustCollectionGroup.Default);

                // The handler is attached before the collection is returned, so no evidence
                // request can be missed.
                c.EvidenceRequired += OnEvidenceRequired;

            return c;
        }
        protected void OnEvidenceRequired(object sender,TrustCollectionEventArgs e) // Requires fast response.
        {
            String        name = null;
            TrustStatement tval = null;
            // The as cast leaves di null for intents that are not DomainIntent.
            DomainIntent     di = e.Intent as DomainIntent;

            if(di!=null && di.DomainName!=null)
            {
                // Only these three intent kinds use the intent's own domain name; any other
                // DomainIntent leaves name null, and nothing is added.
                if(e.Intent is IsOperatorOf || e.Intent is IsAuthorityOf || e.Intent is IsNameOf)
                {
                    name = di.DomainName;
                }
            }
            else if(e.Intent is DomainAuthority)
            {   // This becomes just another QUASADEX domain.
                // The return value is ignored; name is whatever the converter writes for the
                // subject's name.
                ObjectFactory.CreateInstance<IDomainConverter>().TryGetDomainName(e.Subject.Name,out name);
            }
            if(name!=null)
            {
                tval = TryGetDomainEvidence(name,e.Intent,e.Subject);
            }
            if(tval==null)
            {
                return;
            }
            // Reached only when a statement was produced; the early return above leaves the event
            // without a result.
            e.AddResult(tval);
        }
        private TrustStatement TryGetDomainEvidence(String domainname,Object intent,Subject subject)
        {
            TrustStatement tval = null;

            // NoWait is set, so the returned domain handle may not be ready yet; the evidence log
            // shows its DebugState and IsReady.
            try
            {
            // There was no trust evidence about the subject we must requery the domain.
                Target.ExecuteExtract<IDomainHandle>(out IDomainHandle dhandle,new DomainManifestResolveCommand()
                {
                    Domain = domainname,
                    DesiredOutput = typeof(IDomainHandle),
                    NoWait = true,
                });

                // Only a PrincipalSubject holding an IPrincipalHandle gets the domain trust; for
                // any other subject the domain is resolved but null is returned.
                if(subject is PrincipalSubject ps && ps.Principal is IPrincipalHandle ph)
                {
                    if(ShowEvidence) Log.Information("M2578-09: principal [{0}] assign domain [{1}] because [{2}] dstate [{3}] [{4}] ...",ph,dhandle,intent,dhandle.DebugState,dhandle.IsReady);

                    ph.SetTrust(dhandle);

                    tval = new ContextChangedStatement();
                }
            }
            catch(Exception e)
            {
                // Any failure is logged as a warning and null is returned, so the evidence request
                // goes unanswered.
                Warning("W2578-09: identity manager was unable to retrieve domain "+domainname.Quote()+":",e);
            }
            return tval;
        }
    }
}
