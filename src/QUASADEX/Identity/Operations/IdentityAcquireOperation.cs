/*
 * Acquires a security principal from a collection principal factory, using session authentication
 * data and an optional hosting identity. Callers fill the Parameters object through the With
 * methods and then call Execute. Execute validates the authentication first, which can fill in the
 * requested name from the UPN and the hosting identity from the realm. The hosting identity then
 * decides where the password service is looked up, and the password service decides which factory
 * is used. Resolved values are cached in fields that the property getters reuse, and the whole run
 * is timed and journaled.
 */
using System;
using Common;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Extensions;
using QUASADEX.Serialization;
using QUASADEX.Trust;
using QUASADEX.Security;
using Security.Interfaces;
using Security.Interfaces.Passwords;
using QUASADEX.ContentTypes.Security;
using System.Linq;
using Security;
using Communication.Interfaces;
using System.Diagnostics;

namespace QUASADEX.Identity.Operations
{
    // Acquire Identity from (remote) Collection
    internal class IdentityAcquireOperation : StandardOperation
    {
        #region Properties

        protected IPasswordService PasswordService => ValidatePasswordService();

        protected IPrincipalHandle HostingIdentity => ValidateHostingIdentity();

        protected ICollectionPrincipalFactory Factory => ValidateCollection();

        /// <summary>
        /// Cached on first read. ValidateSessionAuthenticationData sets the field from the UPN
        /// instead when no name was requested.
        /// </summary>
        protected String RequestedName => _requestedname ?? (_requestedname = P.RequestedName);

        #endregion Properties

        #region Initialization

        public IdentityAcquireOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
            ;
        }

        #endregion Initialization

        #region Methods operations


        /// <summary>
        /// An explicit hosting identity takes priority: when one is set, the realm from the
        /// authentication data is not resolved as the host.
        /// </summary>
        public IdentityAcquireOperation WithHostingIdentity(Object argument)
        {
            P.HostingIdentity = argument;
            return this;
        }

        public IdentityAcquireOperation WithRequestedName(String name)
        {
            P.RequestedName = name;
            return this;
        }

        public IdentityAcquireOperation WithAuthentication(Object argument)
        {
            P.Authentication = argument;
            return this;
        }

        public ISecurityPrincipal Execute()
        {
            ISecurityPrincipal result;

            // performance 
            var stowatch = new Stopwatch();

            // log flags
            var verbose = ShowVerbose;

            // message
            var l = Common.Log.CreateDebug()
                .WithHeader("M2326-07: identity acquire ...");

            // open journal
            CreateJournal();

            // Timing covers both validation and acquisition. A run of one second or more forces
            // verbose journal output, so 1.2s turns it on while 0.4s leaves the flag as it was.
            try
            {
                // restart performance measurement
                stowatch.Start();


                // validate -------------------
                ValidateAuthentication();
                // Order matters here. Authentication runs first because it can set the requested
                // name and the hosting principal, and the hosting identity must be settled before
                // the password service and factory are derived from it.
                ValidateHostingIdentity();
                ValidateCollection();

                // execute --------------------
                
                
                // acquire
                result = Factory.AcquireIdentity(EC, RequestedName, HostingIdentity, P.Authentication);


                // performance stop                
                stowatch.Stop();

                // enable verbose on high performance
                verbose = verbose || (TimeSpan.FromSeconds(1) <= stowatch.Elapsed);

                // log evaluate message
                l.WithHeader("M2326-07: identity {0} acquired in {1:0.000}s.", result.Name.Quote(), stowatch.Elapsed.TotalSeconds)
                    .WithSeverity(LogSeverity.Information);
            }
            catch(Exception e)
            {
                // Every failure, including validation errors, is rethrown as ApplicationException
                // naming the requested name, which by now may be the UPN taken from the
                // authentication data.
                throw new ApplicationException($"E2162-02: identity acquire {RequestedName.Quote()} failed.", e);
            }
            finally
            {
                // close journal
                EndJournal(l, verbose);
            }

            return result;
        }

        #endregion Methods operations



        #region Methods helpers

        /// <summary>
        /// Resolved once and then cached. If a password service is found, it must itself provide
        /// the factory or the acquire fails. Without a password service, the target's identity
        /// manager supplies a generic remote principal factory.
        /// </summary>
        private ICollectionPrincipalFactory ValidateCollection()
        {
            // default implementation:
            if(_factory == null)
            {
                // 1) try to obtain from password service
                if(PasswordService != null)
                {
                    // Source specific
                    if (PasswordService.TryGetService(out _factory) == false)
                    {
                        throw new NotSupportedException($"E2161-61: password service [{PasswordService}] does not support [{nameof(ICollectionPrincipalFactory)}].");
                    }
                }
                // 2) generic remote identity
                else
                {
                    _factory = Target.GetIdentityManager().GetRemotePrincipalFactory();
                }

            }

            return _factory;
        }

        /// <summary>
        /// Only SessionAuthenticationData is accepted; null or any other type throws
        /// ArgumentException. The validated object is cached, while Execute still passes
        /// P.Authentication, the same object, to the factory.
        /// </summary>
        private Object ValidateAuthentication()
        {
            if(_authentication == null)
            {
                var argument = P.Authentication;

                // Reject null
                if(argument == null)
                {
                    throw new ArgumentException("E2161-54: authentication argument required.");
                }


                // Accept SAD
                if (argument is SessionAuthenticationData sad)
                {
                    _authentication = ValidateSessionAuthenticationData(sad);
                }
                else
                {
                    throw new ArgumentException($"E2161-55: authentication argument [{argument}] was not accepted.");
                }
            }

            return _authentication;
        }

        /// <summary>
        /// Example: with no requested name and UPN "n1", "n1" becomes the requested name. A
        /// requested "n1" with UPN "n2" throws. A null UPN leaves the requested name as it was.
        /// </summary>
        private Object ValidateSessionAuthenticationData(SessionAuthenticationData sad)
        {
            // verify realm (if available)
            if(RequestedName == null)
            {
                _requestedname = sad.UPN;
            }
            else if(sad.UPN != null && RequestedName != sad.UPN)
            {
                throw new ArgumentException($"E2161-56: requested name is not permissible.");
            }
            
            // realm is optional, but if given verify requested realm
            if(sad.Realm == null)
            {
                // A missing realm only produces a warning, and the hosting identity then comes
                // from P.HostingIdentity or stays null.
                Warning($"E2164-07: authentication realm was not specified.");
            }
            else
            {
                // ensure proper group name [NOTE] most probably just based of the sad
                if (P.HostingIdentity == null)
                {
                    // The realm becomes the hosting principal only when no hosting identity was
                    // passed. It is stored directly, so ValidateHostingIdentity returns it
                    // unchanged.
                    _hostingprincipal = Target.ResolveIdentity(sad.Realm);
                }

                Warning($"R2161-58: TODO: [IdentityAcquireOperation] validate SAD signature realm {sad.Realm.Quote()}.");
            }

            return sad;
        }


        private IPrincipalHandle ValidateHostingIdentity()
        {
            // result
            if(_hostingprincipal == null && P.HostingIdentity != null)
            {
                // Converts a passed argument only once. When no argument was passed, the value
                // comes from the realm or stays null.
                _hostingprincipal = SecurityConverter.ConvertToPrincipalHandle(EC, P.HostingIdentity, true);
            }

            return _hostingprincipal;
        }

        /// <summary>
        /// Prefers the first IPasswordService attached to the hosting identity, then falls back to
        /// querying the target by stereotype; finding none is allowed. A null outcome is not
        /// remembered, so each read of PasswordService repeats the search.
        /// </summary>
        private IPasswordService ValidatePasswordService()
        {
            IPasswordService passwordService = null;

            // resolve service
            if(_passwordservice == null)
            {
                // 0) derive Environment based on the hosting principal if available
                if (HostingIdentity != null)
                {
                    // find referenced service  
                    passwordService =
                        HostingIdentity.Attachments.OfType<IPasswordService>()
                        .FirstOrDefault();
                }

                // 1) otherwise try to find service on the query target
                if(passwordService == null)
                {
                    if(Target.TryQueryAsset<IPasswordService>(new StereoTypes.PasswordServiceManagerStereoType(), out passwordService) == false)
                    {
                        // acceptable
                    }
                }
            
                _passwordservice = passwordService;
            }

            return _passwordservice;
        }

        #endregion Methods helpers

        #region Types

        /// <summary>
        /// Raw arguments as given to the With methods, before any conversion or validation.
        /// </summary>
        protected class Parameters
        {
            public Object HostingIdentity;

            public String RequestedName;

            public Object Authentication;

        }

        #endregion Types


        #region Fields

        // arguments
        protected readonly Parameters P = new Parameters();

        // Environment
        private IPrincipalHandle _hostingprincipal;

        // Iss
        private ICollectionPrincipalFactory _factory;

        // PasswordService
        private IPasswordService _passwordservice;

        // Authentication
        private Object _authentication;

        // Iss
        private String _requestedname;

        #endregion Fields

    }
}
