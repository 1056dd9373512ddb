/*
 * Keeps one cached access token for each user name and URI pair, behind a singleton that handles
 * requests as queued events. Callers queue acquire, register or clear events, and the handler for
 * each event type works on an AccessTokenEntry that GetEntry finds or creates. An entry with a
 * missing or expired token starts WebAuthenticationClient.Authenticate with a credential from the
 * caller's factory and parks the acquire event. When authentication finishes, an
 * AuthenticationResultEvent is queued back to the manager, whose handler stores the token and
 * hands the result to the parked events. Registration stores a token supplied from elsewhere in
 * the same way, and Clear fails pending waiters and drops every entry.
 */
using Common;
using Common.Stateful;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Security.OAuth
{
    public class AccessTokenManager : StatefulObject
    {
        /// <summary>
        /// Called with the entry's URI and user name; Authenticate accepts only an X509Certificate2
        /// or an X509Certificate2Collection as the returned object.
        /// </summary>
        public delegate Object CredentialFactory(String uri,String username);

        /// <summary>
        /// Lazy runs the private constructor once, on first use of Instance, and that is also when
        /// the event handlers get registered.
        /// </summary>
        private static readonly Lazy<AccessTokenManager> _instance = new Lazy<AccessTokenManager>(()=>new AccessTokenManager());
        public static AccessTokenManager Instance { get { return _instance.Value; } }

        //used to expose handler interfaces for access-token creation and storage

        private readonly Dictionary<String,AccessTokenEntry> _entries;

        private AccessTokenManager()
        {
            _entries = new Dictionary<String,AccessTokenEntry>();
            // One handler per event type; the public static methods below only queue events, and
            // the work happens in these handlers.
            AddHandler<AcquireTokenEvent>(ProcessAcquireToken);
            AddHandler<AuthenticationResultEvent>(ProcessAuthenticationResult);
            AddHandler<RegisterTokenEvent>(ProcessRegisterToken);
            AddHandler<ClearEvent>(ProcessClear);
        }

        protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(AccessTokenManager));
        /// <summary>
        /// Static so that AccessTokenEntry, which holds no manager reference, can use it when
        /// tracing through Instance.
        /// </summary>
        protected static bool ShowClient => ClassTrace.IsTraceEnabled(typeof(AccessTokenManager));
        protected bool Verbose => ClassTrace.IsTraceEnabled(GetType());

        /// <summary>
        /// Waits on the queued acquire event and reads its Result; the async variant returns the
        /// event's task instead.
        /// </summary>
        public static AccessToken AcquireToken(TokenRequest qtoken,AccessTokenManager.CredentialFactory credential) => Instance.QueueEvent(new AcquireTokenEvent(qtoken,credential)).WaitAndValidate().Result;
        /// <summary>
        /// With no factory, this succeeds only when the entry still holds a valid token or has a
        /// credential cached from an earlier factory; otherwise reading Credential throws
        /// NotSupportedException, and the task fails with it.
        /// </summary>
        public static Task<AccessToken> AcquireTokenAsync(TokenRequest qtoken,CredentialFactory credential=null)
        {
            var qevent = Instance.QueueEvent(new AcquireTokenEvent(qtoken,credential));
            var task = qevent.Task;
            return task;
        }
        /// <summary>
        /// Stores a token obtained elsewhere for the request's user and URI and passes it to any
        /// acquire events parked on that entry.
        /// </summary>
        public static Task RegisterToken(TokenRequest qtoken,AccessToken atoken)=>Instance.QueueEvent(new RegisterTokenEvent(qtoken,atoken)).Task;
        /// <summary>
        /// Waits until every entry has been failed with ObjectDisposedException and the table has
        /// been emptied.
        /// </summary>
        public static void Clear() =>Instance.QueueEvent(new ClearEvent()).WaitAndValidate();

        private void ProcessAcquireToken(AcquireTokenEvent e)
        {
            var entry = GetEntry(e.Request,true);
            try {
                // The factory is replaced on every call, even with null, but a credential the
                // entry has already produced stays cached, so a new factory is consulted only
                // while no credential has been obtained.
                entry.WithCredential(e.Credential).Start(e);
            }catch(Exception ex) {
                // Failures raised before an authentication task exists, such as a missing factory
                // or one that throws, end here and complete only this event.
                Warning(true,"W4514-13: ATM client "+entry.ToDebugString()+" acquisition error: "+ex.Message,ex);
                e.Complete(ex);
            }
        }
        private void ProcessAuthenticationResult(AuthenticationResultEvent e)
        {
            // Handles results posted from the continuation in Start: an error fails the entry's
            // waiters; otherwise the token and its expiry are stored.
            e.Entry.Complete(e.Token,e.Error);
        }
        private void ProcessRegisterToken(RegisterTokenEvent e)
        {
            Exception error = null;
            try {
                // GetEntry is inside the try, so a failure while building the key or the entry is
                // logged instead of escaping the handler.
                var entry = GetEntry(e.Request,true);
                // A registered token is treated like a successful authentication: its expiry is
                // computed and parked acquire events receive it.
                entry.Complete(e.Token,null);
                Trace(Verbose,"M4657-04: ATM client "+entry.ToDebugString()+" registered.");
            }catch(Exception ex) {
                Warning(true,"W4655-10: ATM registration error: "+ex.Message,ex);
            }
            e.Complete(error);
        }
        private void ProcessClear(ClearEvent e)
        {
            // Parked waiters of each entry get an error before the table is emptied, so they are
            // not left holding an entry that is gone; later requests build fresh entries, clients
            // and credentials.
            foreach(var entry in _entries.Values) {
                entry.Complete(null,new ObjectDisposedException("AccessTokenManager"));
            }
            _entries.Clear();
            Exception error = null;
            e.Complete(error);
        }
        private AccessTokenEntry GetEntry(TokenRequest qtoken,bool createif)
        {
            // OfType drops a null UserName or URI before the parts go to ToSeparatorList with "@",
            // so requests with the same user and URI share one entry.
            var key = new String[]{qtoken.UserName,qtoken.URI}.OfType<String>().ToSeparatorList("@");
            AccessTokenEntry entry;
            // With createif false, a missing key leaves entry null, and null is returned.
            if(!_entries.TryGetValue(key,out entry) && createif) {
                entry = new AccessTokenEntry(qtoken);
                _entries.Add(key,entry);
                Trace(Verbose,"M4287-02: ATM client "+entry.ToDebugString()+" added.");
            }
            return entry;
        }

        private abstract class TokenEvent : WaitableEventTaskBase<AccessToken>
        {
            public String ResourceURI => Request.URI;
            public String UserName => Request.UserName;
            public TokenRequest Request { get; }
            public TokenEvent(TokenRequest request)
            {
                Request = request;
            }
        }
        private class AcquireTokenEvent : TokenEvent
        {
            public CredentialFactory Credential{get;}
            public AcquireTokenEvent(TokenRequest qtoken,CredentialFactory credential) : base(qtoken)
            {
                Credential=credential;
            }
        }
        /// <summary>
        /// Extends EventBase rather than a waitable base; it only carries an entry's token or error
        /// from the task continuation back onto the manager's queue.
        /// </summary>
        private class AuthenticationResultEvent : EventBase
        {
            public Exception Error { get; }
            public AccessToken Token { get; }
            public AccessTokenEntry Entry { get; }
            public AuthenticationResultEvent(AccessTokenEntry entry,AccessToken token,Exception error=null)
            {
                Entry = entry;
                Token = token;
                Error = error;
            }
        }
        private class RegisterTokenEvent : TokenEvent
        {
            public AccessToken Token { get; }
            public RegisterTokenEvent(TokenRequest request,AccessToken token) : base(request)
            {
                Token = token;
            }
        }
        private class ClearEvent : WaitableEventBase
        {
            public ClearEvent() {}
        }

        /// <summary>
        /// State for one user and URI: a lazily built client and credential, the last token with
        /// its expiry, and acquire events waiting on an authentication in flight.
        /// </summary>
        private class AccessTokenEntry
        {
            public String URI => Request.URI;

            private readonly Lazy<WebAuthenticationClient> _client;
            public WebAuthenticationClient Client => _client.Value;
            private readonly WaitableEventQueue<AcquireTokenEvent> _waiters;
            private AccessTokenManager.CredentialFactory _credentialfactory;
            private readonly Lazy<Object> _credential;
            /// <summary>
            /// Latest authentication task; each Start that finds no valid token overwrites it.
            /// </summary>
            private Task<AccessToken> _acquiretoken;
            public Object Credential => _credential.Value;
            public String UserName => Request.UserName;
            protected TokenRequest Request { get; }
            public Exception Error { get; private set; }
            /// <summary>
            /// UTC time after which IsTokenValid reports false; DateTime.MaxValue when the token
            /// gave no positive lifetime.
            /// </summary>
            public DateTime Expires { get; private set; }
            private AccessToken _token;

            public AccessTokenEntry(TokenRequest request)
            {
                Request = request;
                // The client is built on first use of Client, with the request URI as its base
                // location.
                _client = new Lazy<WebAuthenticationClient>(()=>new WebAuthenticationClient(URI));
                // With PublicationOnly, a value once produced is kept even if WithCredential later
                // supplies another factory.
                _credential = new Lazy<Object>(ValidateCredential,LazyThreadSafetyMode.PublicationOnly);
                _waiters = new WaitableEventQueue<AcquireTokenEvent>();
            }

            public String ToDebugString() => "("+UserName+"|"+URI+")";

            /// <summary>
            /// Runs through the Lazy until it succeeds; if it throws, the exception is not cached and
            /// the next access calls it again.
            /// </summary>
            private Object ValidateCredential()
            {
                Object credential;
                if(_credentialfactory != null) {
                    credential = _credentialfactory(URI,UserName);
                }else{
                    throw new NotSupportedException("E4656-09: access-token credential ("+UserName+", "+URI+") factory unavailable.");
                }
                return credential;
            }
            public AccessTokenEntry WithCredential(CredentialFactory credential)
            {
                _credentialfactory = credential;
                return this;
            }
            public void Start(AcquireTokenEvent e)
            {
                // An unexpired stored token answers the event at once, without any network
                // traffic.
                if(!IsTokenValid()) {
                    Instance.Trace(ShowClient,"M4679-06: ATM client "+ToDebugString()+" acquire credential ...");
                    // Reading Credential can throw here before anything is queued; the catch in
                    // ProcessAcquireToken then fails only this event.
                    _acquiretoken = Client.Authenticate(Credential);
                    // Stays parked until an AuthenticationResultEvent or a registration completes
                    // this entry's waiter queue.
                    _waiters.Enqueue(e);
                    _acquiretoken.ContinueWith(t =>{
                        Exception error = null;
                        AccessToken token = null;
                        // A faulted task reports an AggregateException, which is passed on as it
                        // is; a cancelled task carries no exception, so one is created.
                        Exception taskast = t.Exception;
                        if(null != taskast) {
                            Instance.Warning(ShowClient,"W4287-16: ATM client "+ToDebugString()+" error ["+taskast.GetType().Name+"]:",taskast);
                            error = taskast;
                        }else if(t.IsCanceled) {
                            error = new TaskCanceledException();
                        }else{
                            Instance.Trace(ShowClient,"M4287-05: ATM client "+URI.Quote()+" succeeded.");
                            token = t.Result;
                        }
                        // The outcome goes back through the manager's queue rather than changing
                        // entry state inside the continuation.
                        Instance.QueueEvent(new AuthenticationResultEvent(this,token,error));
                    });
                    Instance.Trace(ShowClient,"M4287-05: ATM client "+URI.Quote()+" start ...");
                }else{
                    e.Result = _token;
                    e.Complete(Error);
                }
            }
            public void Complete(AccessToken token,Exception error)
            {
                if(error == null) {
                    // A 20-second margin makes renewal start early: expires_in 3600 received now
                    // gives Expires now plus 3580 seconds. A zero or negative lifetime never
                    // expires.
                    if(0 < token.expires_in) {
                        Expires = DateTime.UtcNow.AddSeconds(token.expires_in-20);
                    }else{
                        Expires = DateTime.MaxValue;
                    }
                    _token = token;
                    Instance.Trace(ShowClient,"M4679-05: ATM client "+ToDebugString()+" token "+token.access_token.Quote()+" assigned, expires "+Expires.ToString("O")+".");
                    // The callback copies the stored token into each waiter's Result.
                    _waiters.Complete(null,e => e.Result = _token);
                }else{
                    _waiters.Complete(error);
                }
            }
            private bool IsTokenValid()
            {
                var valid = false;
                if(_token != null) {
                    // Compared in UTC, matching how Complete sets Expires.
                    valid = DateTime.UtcNow < Expires;
                }
                return valid;
            }
        }
    }
}
