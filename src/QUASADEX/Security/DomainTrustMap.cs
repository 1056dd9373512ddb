/*
 * Keeps a collection of trust statements for each domain name (always lower-cased) or the "*"
 * wildcard, and answers whether a caller may act with a given intent for a domain. Grant expands a
 * group or principal into principals and adds an explicit statement for each one to the domain's
 * collection, which AcquireCollection creates on first use. Qualify checks the named domain first
 * and then "*". GetStatus turns collection summaries into GrantResult records. Every read and
 * write of the dictionary happens under one private lock object, and names are validated and
 * lower-cased before they become keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Common;
using Common.Logging;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security.Results;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Scopes;
using QUASADEX.Trust.Statements;
using Security;

namespace QUASADEX.Security
{
    public class DomainTrustMap : IObjectWithDomainPermissions, IEvidenceReferrer
    {
        /// <summary>
        /// Resolved from ObjectFactory on every access; nothing is cached here.
        /// </summary>
        protected ISecurityConverter SecurityConverter
                {
                    get
                    {
                        return ObjectFactory.GetService<ISecurityConverter>();
                    }
                }


        private readonly object _container;


        private readonly Intent _defaultintent;


        /// <summary>
        /// Keys are "*" or lower-case names that passed ValidateDomainName; every access is guarded
        /// by SyncRoot.
        /// </summary>
        private readonly Dictionary<string, ITrustCollection> _map;

        /// <summary>
        /// Each read returns a new list copied under the lock, so callers can enumerate it while
        /// other threads add grants.
        /// </summary>
        public IEnumerable<string> DomainNames => GetDomainNames();

        private object SyncRoot { get; }



        /// <summary>
        /// A new ObjectTrustScope is built on each access.
        /// </summary>
        public ITrustScope Scope => new ObjectTrustScope();


        /// <summary>
        /// container is the object the grants refer to; it appears in ToString and in every
        /// GrantResult.Affected.
        /// </summary>
        public DomainTrustMap(Intent defaultintent, object container)
        {
            SyncRoot = new object();

            _container = container;
            _defaultintent = defaultintent;

            _map = new Dictionary<string, ITrustCollection>();
        }


        /// <summary>
        /// Calls to this method are removed at compile time unless the VERBOSE symbol is defined.
        /// </summary>
        [Conditional("VERBOSE")]
        private void Trace(string message)
        {
            Log.Debug("[{0,-30}] {1}", this, message);
        }

        public override string ToString()
        {
            return GetType().Name + "(" + _container + ")";
        }


        /// <summary>
        /// Acquire the collection of trust statements associated with a particular domain. This adds a new
        /// collection of no statements have already been assigned to the requested domain name.
        /// </summary>
        /// <param name="domain">Domain-name in 'RFC-1035' format or the asterisk.</param>
        public ITrustCollection AcquireCollection(string domain)
        {
            // Throws for a name that is neither a host name nor "*", and "Example.COM" becomes the
            // key "example.com".
            domain = ValidateDomainName(domain);

            ITrustCollection collection;
            // Lookup and insert share one lock, so two concurrent calls for the same new domain
            // get the same collection instead of both adding one.
            lock (SyncRoot)
            {
                if (_map.TryGetValue(domain, out collection))
                {
                    return collection;
                }

                collection = new TrustCollection();
                _map.Add(domain, collection);
            }

            return collection;
        }

        /// <summary>
        /// Grant identities within a domain permission to perform operations just like the [_container].
        /// </summary>
        public void Grant(IExecutionContext ec, string domain, Intent intent, object grouporprincipal)
        {
            // A null intent falls back to KeyStoreManagerIntent, the same default that Qualify
            // applies to a null intent.
            intent = intent ?? new KeyStoreManagerIntent();

            // A group may expand to several principals, and each gets its own statement below; an
            // empty expansion still creates the domain's collection.
            IEnumerable<IPrincipalHandle> domainmemberaccounts = SecurityConverter.ExpandPrincipalCollection(ec, grouporprincipal);

            ITrustCollection tc = AcquireCollection(domain);

            foreach (IPrincipalHandle subject in domainmemberaccounts)
            {
                // The map itself is passed as the last argument.
                tc.Add(new ExplicitTrustStatement(intent, subject, null, this));
            }
        }

        /// <summary>
        /// Revoke identities within a domain permissions they currently have to perform operations like the [_container].
        /// </summary>
        public void Revoke(IExecutionContext ec, string domain, Intent intent, object subject)
        {
            // Always throws, so grants can be added through this class but never revoked.
            throw new NotSupportedException("E2158-23: domain permission revocation is not supported, please restart with modified settings.");
        }

        public bool Qualify(string domain, Intent intent, ISecurityPrincipal caller)
        {
            // Stays indifferent, so Qualify returns false, when neither the domain nor "*" has a
            // collection.
            ResolutionStatement result = new IndifferentStatement();

            domain = ValidateDomainName(domain);

            // Example: "Mail.Example.com" is checked as "mail.example.com" and then "*"; a request
            // for "*" is checked only once.
            IEnumerable<string> domains = ("*" == domain) ? new[] {domain} : new[] {domain, "*"};
            
            foreach (string d in domains)
            {
                ITrustCollection trust;
                // The wildcard fallback is off because "*" is already its own entry in the list.
                if (TryGetCollection(d, out trust, false))
                {
                    // A later collection overwrites an earlier result that did not accept; only an
                    // AcceptStatement ends the search.
                    result = trust.Qualify(caller, intent ?? new KeyStoreManagerIntent(), null);
                    if (result is AcceptStatement)
                    {
                        break;
                    }
                }
            }

            return result is AcceptStatement;
        }


        public IEnumerable<GrantResult> GetStatus(IExecutionContext ec, string domain)
        {
            List<GrantResult> results = new List<GrantResult>();

            lock (SyncRoot)
            {
                // Materialized inside the lock. ConvertTrustCollectionToGrantResults is lazy, so
                // without AddRange here the enumeration would run after the lock is released. A null
                // domain reports every domain; otherwise only the named one, lower-cased like the keys.
                results.AddRange(_map.Where(e => domain == null || e.Key == domain.ToLower()).SelectMany(e => ConvertTrustCollectionToGrantResults(e.Key, e.Value)));
            }

            IEnumerable<GrantResult> list = results;

            return list;
        }

        /// <summary>
        /// Lazily yields one GrantResult per summary statement, which is why GetStatus materializes
        /// it while holding the lock.
        /// </summary>
        private IEnumerable<GrantResult> ConvertTrustCollectionToGrantResults(string domain, ITrustCollection tc)
        {
            foreach(IntentTrustStatement s in tc.Summary.GetElements())
            {
                GrantResult r = new GrantResult();
                r.Domain = new InternetDomainSpecifier(domain);
                r.Affected = _container;
                r.Intent = s.Intent;
                // Every resolution other than AcceptStatement, indifferent ones included, is
                // reported as rejected.
                r.State = (s.Resolution is AcceptStatement) ? ObjectState.granted : ObjectState.rejected;
                r.Subject = s.Subject;
                yield return r;
            }
        }


        private string ValidateDomainName(string domain)
        {
            // Lower-casing comes before validation, so differences in case never give one domain
            // two keys; a null domain throws NullReferenceException here.
            domain = domain.ToLower();
            // The asterisk is accepted explicitly, whatever host-name validation says about it.
            if (!NameValidation.ValidateHostName(domain) && !(domain == "*"))
                throw new ArgumentException("E2158-24: domain trust map expected domain-name or asterisk.");

            return domain;
        }

        private IEnumerable<string> GetDomainNames()
        {
            lock (SyncRoot)
            {
                return _map.Keys.ToList();
            }
        }


        public bool ContainsKey(string name)
        {
            // Lower-cased like the keys but not validated, so an invalid name simply returns
            // false.
            name = name.ToLower();

            lock (SyncRoot)
            {
                return _map.ContainsKey(name);
            }
        }

        public bool TryGetCollection(string name, out ITrustCollection trust, bool wildcard = true)
        {
            lock (SyncRoot)
            {
                bool result;
                // The name is looked up exactly as given. With wildcard true (the default), a
                // missing name falls back to the "*" collection and still returns true if that
                // collection exists.
                if (!_map.TryGetValue(name, out trust))
                {
                    if (wildcard)
                        result = _map.TryGetValue("*", out trust);
                    else
                        result = false;
                }
                else
                {
                    result = true;
                }

                return result;
            }
        }

    }
}
