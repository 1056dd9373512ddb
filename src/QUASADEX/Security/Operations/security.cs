/*
 * Implements command operations for remote principals, key-store and permission management,
 * security status, session authentication and signing. It also provides a base class for key-store
 * supervisors. Each operation takes an execution context, is configured by fluent With... calls
 * that store the command node or a manager, and then runs through Execute, which reads its inputs
 * from the node and the execution target. Many inputs are converted on first use and cached,
 * either in nullable fields or Lazy instances, so the node must be set before any property that
 * reads it. Remote principal operations share a manager that is queried from the target as an
 * asset. Security operations share a handle mapper that a caller can supply or that is fetched by
 * running a status command.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;
using QUASADEX.Security.Abstract;
using QUASADEX.Extensions;
using Common;

namespace QUASADEX.Security.Operations
{
   /// <summary>
   /// Builds a hosted-principal client from the requested name and service location of a connect
   /// command, authenticated by ActorRequired.
   /// </summary>
   public class RemotePrincipalConnectOperation : StandardOperation
   {
      /// <summary>
      /// Cached on the first read of Locator; null means the location has not been converted yet.
      /// </summary>
      private ServiceLocator _locator;
      private string _namerequested;

      protected RemotePrincipalConnectCommand Node
      {
         get; private set;
      }

      protected string NameRequested
      {
         get
         {
            // The conversion result is cached through the assignment, but a conversion that yields
            // null is run again on the next read.
            return _namerequested ?? ( _namerequested = ExpressionConverter.ConvertToString( EC, Node.RequestedName ) );
         }
      }

      public override bool UseDefaultIdentity
      {
         get { return true; }
      }

      protected ServiceLocator Locator
      {
         get { return ValidateLocator(); }
      }

      public RemotePrincipalConnectOperation(
         IExecutionContext ec,
         OperationJournalWriter journal = null
      ) : base( ec, journal ) { }

      /// <summary>
      /// Stores the command and sets the actor from it. Must be called before Execute, since
      /// NameRequested and Locator both dereference Node.
      /// </summary>
      public RemotePrincipalConnectOperation WithNode( RemotePrincipalConnectCommand node )
      {
         Node = node;
         SetActor( Node.Actor );
         return this;
      }

      public object Execute()
      {
         IPrincipalHandle result;
         
         try
         {
            // hosted identity locator
            var locator = new HostedIdentityLocator()
            {
               Authentication = ActorRequired,
               Services = new ServiceLocator[]{ Locator },
               NameRequested = NameRequested
            };

            // The factory receives a locator carrying the actor as authentication, a one-element
            // service array holding the converted location, and the requested name.
            result = new IdentityFactory( EC, null ).CreateHostedPrincipalClient( locator );
         }
         finally
         {
         }
         return result;
      }

      /// <summary>
      /// Converts the command's Location once and tags it with an identity-service specifier; later
      /// calls return the same cached instance.
      /// </summary>
      private ServiceLocator ValidateLocator()
      {
         if( _locator == null )
         {
            _locator = ServiceLocatorConverter.ConvertToServiceLocator( EC, Node.Location )
               .WithSpecifier( new Commands.Identifiers.IdentityServiceSpecifier() );
         }
         return _locator;
      }
   }
}

namespace QUASADEX.Security.Operations
{
   /// <summary>
   /// Creates a remote principal manager over a key-store container passed in through
   /// WithCollection, together with the required actor.
   /// </summary>
   internal class RemotePrincipalManagerCreateOperation : SecurityManagerOperation
   {
      /// <summary>
      /// Raw collection argument as given to WithCollection; it is converted only when
      /// ValidateCollection runs.
      /// </summary>
      private object _argumentcollection;
      private IKeyStoreContainerHandle _collection;

      protected IKeyStoreContainerHandle Collection
      {
         get { return ValidateCollection(); }
      }

      public override bool UseDefaultIdentity
      {
         get { return true; }
      }

      public RemotePrincipalManagerCreateOperation(
         IExecutionContext ec,
         OperationJournalWriter journal = null
      ) : base( ec, journal ) { }

      /// <summary>
      /// Stores the argument without converting it, so a missing or invalid value only fails when
      /// Execute reads Collection.
      /// </summary>
      public RemotePrincipalManagerCreateOperation WithCollection( object collection )
      {
         _argumentcollection = collection;
         return this;
      }

      public IRemotePrincipalManager Execute()
      {
         IRemotePrincipalManager result;

         try
         {
            // Reading Collection triggers the conversion here; a missing argument throws
            // ArgumentException before the manager is built.
            result = new RemotePrincipalManager( Collection, ActorRequired );
         }
         finally
         {
         }
         return result;
      }

      /// <summary>
      /// Converts on the first call and caches the result. If the conversion throws, _collection
      /// stays null and the next call tries again.
      /// </summary>
      private IKeyStoreContainerHandle ValidateCollection()
      {
         if( _collection == null )
         {
            var argument = _argumentcollection;
            if( argument == null )
            {
               throw new ArgumentException( "E2576-03: security collection argument required." );
            }
            _collection = SecurityConverter.ConvertToKeyStoreContainerHandle( EC, argument, null );
         }
         return _collection;
      }
   }
}

namespace QUASADEX.Security.Operations
{
   /// <summary>
   /// Acquires a hosted identity from the remote principal manager and reports its object
   /// reference, whether it has a private key, and its certificate content.
   /// </summary>
   internal class RemotePrincipalOpenOperation : RemotePrincipalOperation
   {
      // command node
      protected RemotePrincipalOpenCommand Node
      {
         get; private set;
      }

      public RemotePrincipalOpenOperation(
         IExecutionContext ec,
         OperationJournalWriter journal = null
      ) : base( ec, journal ) { }

      public RemotePrincipalOpenOperation WithNode( RemotePrincipalOpenCommand node )
      {
         Node = node;
         return this;
      }

      public RemotePrincipalStatus Execute()
      {
         RemotePrincipalStatus result;
         global::Security.ISecurityPrincipal acquired;
         var actor = EC.GetCallingPrincipal();
         // When the command gives no name, falls back to the caller's certificate UPN. The caller
         // must be an ISecurityPrincipal or the cast throws InvalidCastException.
         var name = Node.RequestedName ?? ( (global::Security.ISecurityPrincipal)actor ).Certificate.UPN;
         
         // RPM is resolved at this point, so a target without the manager asset throws
         // NotSupportedException here.
         acquired = RPM.AcquireHostedIdentity( name, (global::Security.ISecurityPrincipal)actor );

         result = new RemotePrincipalStatus();
         // The acquired identity is expressed as an object reference relative to Target.
         result.Identity = ObjectReferenceConverter.ToObjectReference( Target, acquired );
         result.HasPrivateKey = acquired.HasPrivateKey;
         result.Certificate = acquired.GetCertificateContent();
         return result;
      }
   }
}

namespace QUASADEX.Security.Operations
{
   using QUASADEX.StereoTypes;
   
   /// <summary>
   /// Base for operations that need the target's remote principal manager, resolving it on the
   /// first use of RPM.
   /// </summary>
   internal abstract class RemotePrincipalOperation : StandardOperation
   {
      private readonly Lazy<IRemotePrincipalManager> _rpm;

      protected IRemotePrincipalManager RPM
      {
         get { return _rpm.Value; }
      }

      public RemotePrincipalOperation(
         IExecutionContext ec,
         OperationJournalWriter journal = null
      ) : base( ec, journal )
      {
         // Lazy in its default thread-safety mode caches the first result. If the factory throws,
         // that exception is also cached and rethrown on every later read of RPM.
         _rpm = new Lazy<IRemotePrincipalManager>( GetRemotePrincipalManager );
      }

      private IRemotePrincipalManager GetRemotePrincipalManager()
      {
         IRemotePrincipalManager result;
         // Queries the target for an asset that matches the remote principal manager stereotype.
         if( !Target.TryQueryAsset( new RemotePrincipalManagerStereoType(), out result ) )
         {
            throw new NotSupportedException( "E2128-13: remote principal manager unavailable." );
         }
         return result;
      }
   }
}

namespace QUASADEX.Security.Operations
{
   using SPC=global::Security.Principals.PrincipalRemotingProxy;
   
   /// <summary>
   /// Passes opaque request content through a principal remoting proxy built on the remote
   /// principal manager and returns the reply as a byte array.
   /// </summary>
   internal class RemotePrincipalRequestOperation : RemotePrincipalOperation
   {
      // command node
      protected RemotePrincipalRequestCommand Node
      {
         get; private set;
      }

      public RemotePrincipalRequestOperation(
         IExecutionContext ec,
         OperationJournalWriter journal = null
      ) : base( ec, journal ) { }

      public RemotePrincipalRequestOperation WithNode( RemotePrincipalRequestCommand node )
      {
         Node = node;
         return this;
      }

      public RemotePrincipalResponseResult Execute()
      {
         RemotePrincipalResponseResult result;
         // the caller authentication
         global::Security.ISecurityPrincipal actor;

         // The calling principal is read inside a privilege section with owner access, and that
         // section is disposed before the rest of the request runs.
         using( new ExecutionContextPrivilegeSection( EC, new OwnerAccess() ) )
         {
            actor = EC.GetCallingPrincipal();
         }

         // RPM is resolved here, so a missing manager throws before any content is processed.
         var host = new RemotePrincipalHost( RPM, actor );
         var handler = new SPC( host, null );
         object content = Node.Content;
         // Content passes through three stages: the raw node value, the proxy's transacted reply,
         // and then a byte array from ContentConverter.
         content = handler.Transact( content );
         content = ContentConverter.ConvertToByteArray( EC, content );
         
         result = new RemotePrincipalResponseResult();
         result.Content = content;
         return result;
      }
   }
}

namespace QUASADEX.Security.Operations
{
   /// <summary>
   /// Base for security manager operations, providing conversion of principal and key-store
   /// arguments to handles.
   /// </summary>
   internal abstract class SecurityManagerOperation : StandardOperation
   {
      public SecurityManagerOperation(
         IExecutionContext ec,
         OperationJournalWriter journal = null
      ) : base( ec, journal ) { }

      protected IPrincipalHandle ValidatePrincipal( object principal )
      {
         return SecurityConverter.ConvertToPrincipalHandle( EC, principal );
      }

      /// <summary>
      /// Accepts the string "local" in any letter case, for example "LOCAL", as a shorthand. It
      /// runs a key-store connect command for the user key store on the target and converts that
      /// result instead. Any other argument is converted directly.
      /// </summary>
      protected IKeyStoreContainerHandle ValidateKeyStoreManager( object argument )
      {
         if(argument is string && ((string)argument).Equals("local", StringComparison.InvariantCultureIgnoreCase))
         {
            var connect =
               new KeyStoreConnectCommand()
               {
                  Location = new UserKeyStoreSpecifier()
               };

            argument = Target.Execute(connect);
         }
         return SecurityConverter.ConvertToKeyStoreContainerHandle( EC, argument );
      }
   }
}

namespace QUASADEX.Security.Operations
{
   using global::Security.Configuration;

   /// <summary>
   /// Base for operations that need a security handle mapper, either set through SetMapper or
   /// fetched from the target.
   /// </summary>
   internal abstract class SecurityOperation : StandardOperation
   {
      private readonly Lazy<ISecurityHandleMapper> _mapper;
      /// <summary>
      /// Caller-supplied mapper. It takes effect only if set before Mapper is first read, because
      /// the Lazy keeps its first value.
      /// </summary>
      private ISecurityHandleMapper _usermapper;

      protected ISecurityHandleMapper Mapper
      {
         get { return _mapper.Value; }
      }

      public SecurityOperation(
         IExecutionContext ec,
         OperationJournalWriter journal = null
      ) : base( ec, journal )
      {
         _mapper = new Lazy<ISecurityHandleMapper>( AcquireHandleMapper );
      }

      protected void SetMapper( ISecurityHandleMapper mapper )
      {
         _usermapper = mapper;
      }

      private ISecurityHandleMapper AcquireHandleMapper()
      {
         // Without a caller mapper, runs a security status command that asks for the mapper type
         // and extracts an ISecurityHandleMapper from its output.
         return _usermapper ?? Target.ExecuteExtract<ISecurityHandleMapper>(
            new SecurityStatusCommand( typeof( ISecurityHandleMapper ) )
         );
      }
   }
}

namespace QUASADEX.Security.Operations
{
   using global::Security.Configuration;
   
   /// <summary>
   /// Runs the status actions named by a command's arguments and returns their collected results in
   /// argument order.
   /// </summary>
   internal class SecurityStatusOperation : SecurityOperation
   {
      /// <summary>
      /// Built from the node's arguments on the first read of Actions.
      /// </summary>
      private readonly Lazy<Action[]> _actions;
      /// <summary>
      /// Each action appends to this list. Actions that add nothing, such as the installation
      /// check, contribute no entry.
      /// </summary>
      private readonly List<object> _results;

      protected SecurityStatusCommand Node
      {
         get; private set;
      }

      protected Action[] Actions
      {
         get { return _actions.Value; }
      }

      public SecurityStatusOperation(
         IExecutionContext ec,
         OperationJournalWriter journal = null
      ) : base( ec, journal )
      {
         _actions = new Lazy<Action[]>( ()=>ValidateArguments().ToArray() );
         _results = new List<object>();
      }

      public SecurityStatusOperation WithMapper( ISecurityHandleMapper mapper )
      {
         SetMapper( mapper );
         return this;
      }

      public SecurityStatusOperation WithNode( SecurityStatusCommand node )
      {
         Node = node;
         return this;
      }

      /// <summary>
      /// Maps each argument to an action. Strings are lowered and matched against "default",
      /// "handle-mapper" and "pscm-install"; a Type must be exactly ISecurityHandleMapper. Any
      /// other string, type or value throws ArgumentException. A duplicate argument adds its action
      /// twice. With no arguments the default status action is used, so an empty list yields one
      /// SecuritySessionStatusResult.
      /// </summary>
      private IEnumerable<Action> ValidateArguments()
      {
         List<Action> result = new List<Action>();
         foreach (object argument in Node.Arguments)
         {
            string str = argument as string;
            if (str != null)
            {
               switch (str.ToLower())
               {
                  case "default":
                     result.Add(GetSecurityStatus);
                     break;
                  case "handle-mapper":
                     result.Add(GetHandleMapper);
                     break;
                  case "pscm-install":
                     result.Add(CheckPscmInstallation);
                     break;
                  default:
                     throw new ArgumentException("E2175-04: security status argument " + str.Quote() + " was not accepted.");
               }
            }
            else if (argument is Type)
            {
               if (typeof(ISecurityHandleMapper).Equals(argument))
               {
                  result.Add(GetHandleMapper);
               }
               else
               {
                  throw new ArgumentException("E2175-13: security status argument [" + argument + "] not supported.");
               }
            }
            else
            {
               throw new ArgumentException("E2175-03: security status argument [" + argument + "] not supported.");
            }
         }
         if (!result.Any())
         {
            result.Add(GetSecurityStatus);
         }
         return result;
      }

      private void AddResult( object result )
      {
         _results.Add( result );
      }

      public  object[] Execute()
      {
         object [] result;

         try
         {
            ValidateArguments();

            // An exception from any action, such as the PSCM check, ends Execute before the result
            // array is produced.
            foreach( var action in Actions )
            {
               action();
            }
            result = _results.ToArray();
         }
         finally
         {
         }
         return result;
      }

      /// <summary>
      /// Reports a connected state, the configured default key-store implementation and the
      /// target's default identity.
      /// </summary>
      private void GetSecurityStatus()
      {
         var ss = new SecuritySessionStatusResult()
         {
            GeneralState = ObjectState.connected,
            DefaultImplementation = KeyStoreConfigurationDefaults.DefaultImplementation,
            DefaultIdentity = Target.GetDefaultIdentity()
         };

         AddResult( ss );
      }

      private void GetHandleMapper()
      {
         // Reading Mapper can run the target status command the first time it is used.
         AddResult( Mapper );
      }

      /// <summary>
      /// Adds no result; it only throws NotSupportedException when the PSCM installation check
      /// fails.
      /// </summary>
      private void CheckPscmInstallation()
      {
         if( !PscmKeyStoreConfiguration.ValidateInstallation() )
         {
            throw new NotSupportedException( "E3377-13: PSCM library was not supported." );
         }
      }
   }
}

namespace QUASADEX.Security.Operations
{
   using QUASADEX.Security.Abstract;
   using Common;

   /// <summary>
   /// Checks whether a service identity holds permission for a subject, service name and scopes.
   /// The check counts as granted when the manager returns a permission.
   /// </summary>
   internal class ServicePermissionCheckOperation : ServicePermissionOperation
   {
      private readonly Lazy<string[]> _scopes; 

      protected ServicePermissionCheckCommand Node
      {
         get; private set;
      }

      protected string [] ScopesRequested
      {
         get { return _scopes.Value; }
      }

      public ServicePermissionCheckOperation(
         IExecutionContext ec,
         OperationJournalWriter journal = null
      ) : base( ec, journal )
      {
         _scopes = new Lazy<string[]>( ValidateScopes );
      }

      public ServicePermissionCheckOperation WithManager( IServicePermissionManager manager )
      {
         SetManager( manager );
         return this;
      }

      /// <summary>
      /// Subject and service identity are taken from the node at this point, so WithNode must run
      /// before Execute.
      /// </summary>
      public ServicePermissionCheckOperation WithNode( ServicePermissionCheckCommand node )
      {
         Node = node;
         SetSubject( Node.NameRequested );
         SetServiceIdentity( Node.Caller );
         return this;
      }

      /// <summary>
      /// Scopes are copied as given, without the expression conversion that the set operation
      /// applies.
      /// </summary>
      private string[] ValidateScopes()
      {
         return Node.Scopes.ToArray();
      }

      public ServicePermissionResult Execute()
      {
         ServicePermissionResult result;
         // When the node has no origin, the operation itself is passed as the origin.
         var cp = new ServicePermissionCheckParameters()
         {
            Origin = Node.Origin ?? this
         };

         result = new ServicePermissionResult();
         result.Permission = Manager.Check( ServiceIdentity, SubjectKey, Node.ServiceName, cp, ScopesRequested );
         // A null permission from the manager means denied; any non-null value counts as granted.
         result.IsGranted = ( result.Permission != null );
         return result;
      }
   }
}

namespace QUASADEX.Security.Operations
{
   using QUASADEX.Security.Abstract;
   
   /// <summary>
   /// Applies configuration to the service permission manager; the only setting applied is the
   /// command's database.
   /// </summary>
   internal class ServicePermissionConfigureOperation : ServicePermissionOperation
   {
      public ServicePermissionConfigureCommand Node
      {
         get; private set;
      }

      public ServicePermissionConfigureOperation(
         IExecutionContext ec,
         OperationJournalWriter journal = null
      ) : base( ec, journal ) { }
      
      public ServicePermissionConfigureOperation WithServicePermissionManager( IServicePermissionManager manager )
      {
         SetManager( manager );
         return this;
      }
      
      public ServicePermissionConfigureOperation WithNode( ServicePermissionConfigureCommand node )
      {
         Node = node;
         return this;
      }

      /// <summary>
      /// With no database on the node, nothing happens and null is returned. Otherwise the manager
      /// must implement IServicePermissionManagerConfiguration, or ArgumentException is thrown
      /// after the database has already been converted.
      /// </summary>
      public object Execute()
      {
         // work on configuration
         if( Node.Database != null )
         {
            var database = DatabaseConverter.ConvertToDatabaseHandle( EC, Node.Database );
            if( Manager is IServicePermissionManagerConfiguration )
            {
               ( (IServicePermissionManagerConfiguration)Manager ).Database = database;
            }
            else
            {
              throw new ArgumentException( "E4663-07: SPM does not support configuration." );
            }
         }
         return null;
      }
   }
}

namespace QUASADEX.Security.Operations
{
   using QUASADEX.Security.Abstract;
   using Common;

   /// <summary>
   /// Resets and/or sets the permissions that a service identity grants to a subject for one
   /// service name.
   /// </summary>
   internal class ServicePermissionSetOperation : ServicePermissionOperation
   {
      private readonly Lazy<string[]> _scopes;
      /// <summary>
      /// The service name is resolved once; see ValidateServiceName.
      /// </summary>
      private readonly Lazy<string> _servicename;

      protected ServicePermissionSetCommand Node
      {
         get; private set;
      }

      protected bool Reset
      {
         get { return ExpressionConverter.ConvertToBoolean( EC, Node.Reset ); }
      }

      protected string ServiceName
      {
         get { return _servicename.Value; }
      }

      protected string [] Scopes
      {
         get { return _scopes.Value; }
      }

      public ServicePermissionSetOperation(
         IExecutionContext ec,
         OperationJournalWriter journal = null
      ) : base( ec, journal )
      {
         _scopes = new Lazy<string[]>( ValidateScopes );
         _servicename = new Lazy<string>( ValidateServiceName );
      }

      public ServicePermissionSetOperation WithManager( IServicePermissionManager manager )
      {
         SetManager( manager );
         return this;
      }

      /// <summary>
      /// Service identity and subject come from the node here. The service identity is also the
      /// fallback source of the service name.
      /// </summary>
      public ServicePermissionSetOperation WithNode( ServicePermissionSetCommand node )
      {
         Node = node;
         SetServiceIdentity( Node.ServiceIdentity );
         SetSubject( Node.Subject );
         return this;
      }

      /// <summary>
      /// Uses the node's ServiceName when present; otherwise it takes the Name of the service
      /// identity if that is an IPrincipalHandle. A null, blank or rejected file-name result throws
      /// ArgumentException. For example, an identity that is not a handle and no service name gives
      /// "service name required".
      /// </summary>
      private string ValidateServiceName()
      {
         string result = null;
         if( Node.ServiceName == null )
         {
            var handle = Node.ServiceIdentity as IPrincipalHandle;
            if( handle != null )
            {
               result = handle.Name;
            }
         }
         else
         {
            result = ExpressionConverter.ConvertToString( EC, Node.ServiceName );
         }

         if ( String.IsNullOrWhiteSpace( result ) )
         {
            throw new ArgumentException( "E4664-06: service name required." );
         }
         if( !NameValidation.ValidateFileName( result ) )
         {
            throw new ArgumentException( "E4664-05: service name " + result.Quote() + " was not accepted." );
         }
         return result;
      }
      
      /// <summary>
      /// Each scope goes through expression conversion to a string, and the array is cached by the
      /// Lazy.
      /// </summary>
      private string[] ValidateScopes()
      {
         return Node.Scopes.Select(
            s => ExpressionConverter.ConvertToString( EC, s )
         ).ToArray();
      }
      
      /// <summary>
      /// The reset is applied before the set, so a command carrying both has its scopes set after
      /// the reset.
      /// </summary>
      public object Execute()
      {
         // reset first if called
         if( Node.Reset )
         {
            Manager.Reset( ServiceIdentity, SubjectKey );
         }

         // if there are any scopes, set the permissions
         if( Scopes.Length != 0 )
         {
            // ServiceName is resolved only here, so a command with no scopes never validates the
            // service name.
            Manager.Set( ServiceIdentity, SubjectKey, ServiceName, Scopes );
         }
         return null;
      }
   }
}

namespace QUASADEX.Security.Operations
{
   using QUASADEX.Security.Abstract;

   using Common;

   using QUASADEX.Interfaces;
   using QUASADEX.Operations;
   using QUASADEX.Commands.Session;
   using QUASADEX.Extensions;
   using QUASADEX.Exceptions;

   using global::Security.Interfaces.Authentication;

   /// <summary>
   /// Processes the authentication data of a session command through the configured manager, using
   /// the execution context's remote session as the authentication context.
   /// </summary>
   internal class SessionAuthenticateOperation : StandardOperation
   {
      private ISessionAuthenticationContext _context;
      /// <summary>
      /// Must be supplied through WithManager; otherwise the Manager property throws
      /// ArgumentNullException.
      /// </summary>
      private IAuthenticationManagerConfiguration _manager;
      private SessionAuthenticateCommand _node;
      
      protected IAuthenticationManagerConfiguration Manager
      {
         get => _manager ?? throw new ArgumentNullException();
      }

      protected ISessionAuthenticationContext Context
      {
         get => ValidateSession();
      }

      public SessionAuthenticateOperation(
         IExecutionContext ec,
         OperationJournalWriter journal = null
      ) : base( ec, journal ) { }

      public SessionAuthenticateOperation WithManager( IAuthenticationManagerConfiguration manager )
      {
         _manager = manager;
         return this;
      }

      public SessionAuthenticateOperation WithNode( SessionAuthenticateCommand node )
      {
         _node = node;
         return this;
      }

      public SessionAuthenticateResult Execute()
      {
         SessionAuthenticateResult result = new SessionAuthenticateResult();

         try
         {
            ValidateSession();

            // The configuration object is cast to IAuthenticationManager. A manager that does not
            // implement it fails with InvalidCastException, which the catch below wraps.
            IAuthenticationSession session = ( (IAuthenticationManager)Manager ).Open( Context, Target, null );
            IAuthenticationContext2 context;
            // The session supplies an IAuthenticationContext2 through its service lookup. That
            // context processes the node's data, and its reply is stored as Data.
            session.GetService<IAuthenticationContext2>( out context );
            result.Data = context.Process( _node.Data );
         }
         catch( Exception ex )
         {
            // Every failure, including argument errors from ValidateSession, is logged with its
            // summary and rethrown as SessionAuthenticationException, with the original exception
            // kept as the inner exception.
            Log.Error( "{0}", "E2473-18: session authentication error:\n" + ex.ToSummaryString() );
            throw new SessionAuthenticationException( "E2473-18: session authentication error.", ex );
         }
         finally
         {
         }
         return result;
      }

      /// <summary>
      /// Takes the remote session from the execution options and caches it. The loop body runs at
      /// most once: a null session, or one that is not an ISessionAuthenticationContext, throws
      /// ArgumentException, while a matching one is stored and ends the loop. Once cached, later
      /// calls return it without checking it again.
      /// </summary>
      private ISessionAuthenticationContext ValidateSession()
      {
         object session = EC.Options.RemoteSession;
         while( _context == null )
         {
            if( session == null )
            {
               throw new ArgumentException( "E2473-16: session authentication session argument required." );
            }

            ISessionAuthenticationContext sessionAuthenticationContext = session as ISessionAuthenticationContext;
            if ( sessionAuthenticationContext != null )
            {
               _context = sessionAuthenticationContext;
               continue;
            }

            // we did not understand the session argument
            throw new ArgumentException( $"E2473-17: session authentication session argument [{session}] was not accepted." );
         }
         return _context;
      }
   }
}

namespace QUASADEX.Security.Operations
{
   /// <summary>
   /// Signs with the DSA signer service of the actor named by the command. Returns the produced
   /// message followed by the signature as one binary content specifier.
   /// </summary>
   internal class SignatureSignOperation : StandardOperation
   {
      private global::Security.Interfaces.KeyStores.IDSASigner _signer;
      private global::Security.Interfaces.KeyStores.IKeyStoreLoad _load;
      
      protected global::Security.Interfaces.KeyStores.IKeyStoreLoad Load
      {
         // The key-store loader and the signer are each fetched from ActorRequired once and then
         // cached.
         get { return _load ?? ( _load = ActorRequired.GetService<global::Security.Interfaces.KeyStores.IKeyStoreLoad>() ); }
      }

      protected QUASADEX.Commands.Security.SignatureSignCommand Node
      {
         get; private set;
      }

      protected global::Security.Interfaces.KeyStores.IDSASigner Signer
      {
         get { return _signer ?? ( _signer = ActorRequired.GetService<global::Security.Interfaces.KeyStores.IDSASigner>() ); }
      }

      public override bool UseDefaultIdentity
      {
         get { return true; }
      }

      public SignatureSignOperation(
         IExecutionContext ec,
         OperationJournalWriter journal = null
      ) : base( ec, journal ) { }

      public SignatureSignOperation WithNode( QUASADEX.Commands.Security.SignatureSignCommand node )
      {
         Node = node;
         // The actor comes from the command's Signer; ActorRequired then resolves the principal
         // whose services and key are used.
         SetActor( node.Signer );
         return this;
      }

      public object Execute()
      {
         QUASADEX.Commands.Content.Specifiers.BinaryContentSpecifier result;
         
         try
         {
            #region -- sign --
            byte[] sig, msg;
            // The key is opened from the actor's KeyID passed through Base32Encoding. The actor
            // must be an ISecurityPrincipal or the cast throws.
            var key = Load.Open( Base32Encoding.GetBytes( ((global::Security.ISecurityPrincipal)ActorRequired).KeyID ) );
            Signer.DSASign( StringExtensions.ToUTF8( "hello world" ), key, out msg, out sig );
            
            // Output is the message bytes followed directly by the signature bytes, with no
            // separator or length prefix, so a reader needs the signature length to split them.
            result = new Commands.Content.Specifiers.BinaryContentSpecifier( msg.Concat( sig ) );
            #endregion
         }
         finally
         {
         }
         return result;
      }
   }
}

namespace QUASADEX.Security.Implementation.Supervisor
{
   using QUASADEX.Commands.Security;
   using QUASADEX.Diagnostics;
   
   /// <summary>
   /// Base for key-store supervisors. It provides trace helpers, a key that identifies a key store
   /// by kind and location, and the abstract collection and open members.
   /// </summary>
   internal abstract class KeyStoreSupervisor00Abstract : QUASADEX.Handles.ManagerObject, QUASADEX.Security.Abstract.IKeyStoreSupervisor
   {
      /// <summary>
      /// Evaluated on every read, so a change to the trace setting for the supervisor trace class
      /// takes effect without recreating the supervisor.
      /// </summary>
      protected bool Verbose
      {
         get { return Common.ClassTrace.IsTraceEnabled( typeof( TraceKeyStoreSupervisor ) ); }
      }

      /// <summary>
      /// When condition is true, writes a debug entry whose header is this supervisor's ToString
      /// padded to 30 characters plus the message, with data attached.
      /// </summary>
      protected void Trace( bool condition, string message, params object[] data )
      {
         if( condition )
         {
            Log.CreateDebug()
               .WithHeader( "[{0,-30}] {1}", this, message )
               .WithData( data )
               .Submit();
         }
      }

      /// <summary>
      /// Traces only when Verbose is on.
      /// </summary>
      protected void Trace( string message )
      {
         Trace( Verbose, message );
      }

      /// <summary>
      /// Value-style key for a key store. Two identifiers are equal when their qualifiers have the
      /// same runtime type and their locations are equal by object.Equals, so the qualifiers'
      /// property values are ignored.
      /// </summary>
      protected internal class KeyStoreIdentifier
      {
         public readonly KeyStoreSpecifier Qualifier;
         public readonly object Location;

         public KeyStoreIdentifier(
            KeyStoreSpecifier      qualifier,
            object                 location
         )
         {
            Qualifier = qualifier;
            Location = location;
         }

         public KeyStoreIdentifier(
            KeyStoreLocator locator
         )
         {
            // A locator without a Kind throws ArgumentNullException; its location may be null.
            Qualifier = locator.Kind ?? throw new ArgumentNullException();
            Location = locator.Location;
         }

         public override bool Equals( object obj )
         {
            var other = obj as KeyStoreIdentifier;
            if( other == null )
            {
               return false;
            }
            // Two null locations compare equal through object.Equals.
            return Qualifier.GetType() == other.Qualifier.GetType() && object.Equals( Location, other.Location );
         }

         public override int GetHashCode()
         {
            // Matches Equals by hashing only the qualifier type and the location, with a null
            // location contributing 0. The sum wraps on overflow in the default unchecked context.
            return Qualifier.GetType().GetHashCode() + ( Location?.GetHashCode() ?? 0 );
         }
      }
      
      public KeyStoreSupervisor00Abstract(
         IExecutionTarget et
      ) : base( et ) { }
      
      /// <summary>
      /// Formats as the type name followed by the target identifier in parentheses; this is the
      /// text that appears in trace headers.
      /// </summary>
      public override string ToString()
      {
         return GetType().Name + "(" + Target.TargetIdentifier.To7String() + ")";
      }
      
      public abstract global::Security.IKeyStoreManager GetCollection(
         IExecutionContext ec,
         KeyStoreSpecifier qualifier,
         object location
      );

      public abstract QUASADEX.Interfaces.IKeyStoreHandle Open(
         IExecutionContext ec,
         QUASADEX.Commands.Security.KeyStoreSpecifier kind,
         object location,
         string label
      );
   }
}
