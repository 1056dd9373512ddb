using global::Common;
using global::Security.Context;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Security;
using Communication.Server.HTTP;
using Communication.Server.HTTP.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace DRATAVEL.Network
{
	public class DRATAVELWebServer
		:
		HttpServerMif,
		ICubeRepositoryServer
	{
		/// <summary>
		/// Each value is built once by its Validate method. Reading Dispatcher also resolves
		/// Security, and reading CCM or Handler also builds Dispatcher.
		/// </summary>
		readonly Lazy<IWebDispatcher> _dispatcher;
		readonly Lazy<DRATAVELWebHandler> _handler;
		readonly Lazy<PfxProtectionService> _protection;
		readonly Lazy<IClientCertificateManager> _ccm;
		readonly Lazy<ISecurityContext> _security;

		/// <summary>
		/// Filled by SetSupervisorAccess and handed to the dispatcher when it is built, so the
		/// SupervisorNames getter reads this set as it stands.
		/// </summary>
		readonly HashSet<string> _supervisornames = new HashSet<string>() ;

		/// <summary>
		/// Held by the setters and read only when the matching lazy value is built. Setting
		/// Protection after it is first read does not change the built value.
		/// </summary>
		PfxProtectionService _givenprotection ;
		ISecurityContext _givensecurity ;

		public string ActiveBackupMediaURL { get; set; }
		public string ConnectionString { get; set; }

		public IClientCertificateManager CCM { get => _ccm.Value ; }
		public IWebDispatcher Dispatcher { get => _dispatcher.Value ; }

		public string LocalCacheDirectory { get; set; }
		public string LocalWebApplicationDirectory { get; set; }

		internal DRATAVELWebHandler Handler { get => _handler.Value ; }
		public string PfxFileName { get; set; } 
		public string PfxDirectory { get; set; } 
		public object PfxPassword { get ; set ; }
		public string X509CommonName { get; set; }
		public string X509CertHash { get; set; } 

		public PfxProtectionService Protection { get => _protection.Value ; set => SetProtection(value) ; }

		public string[] RepositoryServices { get; set; }

		public ISecurityContext Security { get => _security.Value ; set => SetSecurity(value) ; }
		
		public HostCertificateSource SecuritySource { get ; set ; }
		/// <summary>
		/// Reads back as a ";"-joined list. Writing splits the text and adds to the set rather than
		/// replacing it.
		/// </summary>
		public string SupervisorNames { get => _supervisornames.ToSeparatorList(";") ; set => SetSupervisorNames(value) ; }

		public DRATAVELWebServer()
		{
			Label = nameof(DRATAVELWebServer);
			Address = IPAddress.Parse("127.0.0.1");
			Port= 10017 ;
			// Only the 5262 context can switch a connection to a web socket (CUBE_GET).
			UseContext5262 = true;

			// Only the factories are registered here, so properties set after construction are
			// still seen when each value is built.
			_dispatcher = new Lazy<IWebDispatcher>(ValidateDispatcher);
			_handler = new Lazy<DRATAVELWebHandler>(ValidateWebHandler);
			_protection = new Lazy<PfxProtectionService>(ValidateProtection) ;
			_ccm = new Lazy<IClientCertificateManager>(ValidateClientCertificateManager); 
			_security = new Lazy<ISecurityContext>(ValidateSecurity);
		}

		public override string ToString() => GetType().Name;

		protected bool ShowValidation { get => Verbose ; }

		bool ICubeRepositoryServer.IsRunning { get => IsRunning ; }

		string ICubeRepositoryServer.Location { get => Location ; }

		void SetProtection( PfxProtectionService value ) { _givenprotection = value ; } 

		PfxProtectionService ValidateProtection() => _givenprotection ?? new PfxProtectionService();

		DRATAVELWebHandler ValidateWebHandler() => new DRATAVELWebHandler(Dispatcher) ;

		/// <summary>
		/// The certificate is installed first, which resolves Security before the dispatcher is
		/// configured with it.
		/// </summary>
		IWebDispatcher ValidateDispatcher() 
		{
			InstallServerCertificate();

			var d = new DRATAVELWebDispatcher()
				.WithLocalCacheDirectory(LocalCacheDirectory)
				.WithConnectionString(ConnectionString)
				.WithRepositoryLocation(Location)
				.WithSecurity(Security)
				.WithWebServer(this)
				;

			d.Configuration.LocalWebApplicationDirectory = LocalWebApplicationDirectory;
			d.Configuration.ActiveBackupMediaURL = ActiveBackupMediaURL;
			// Names added after this point are forwarded by SetSupervisorAccess.
			if( _supervisornames.Any() )
			{
				d.SetSupervisorAccess(_supervisornames.ToArray());
			}
			return d;
		}

		ISecurityContext ValidateSecurity()
		{
			// Both are kept outside the try so the catch can name the attempted source in its log.
			var which = default(string) ;
			var openwith = default(object);

			try
			{
				ISecurityContext ret ;

				// Order of precedence: the given context, then SecuritySource, then
				// X509CommonName, else none.
				if ( _givensecurity != null )
				{
					which = $"opening given security [{_givensecurity}]" ;
					ret = _givensecurity ;
				}
				else
				{
					var scs = SecuritySource ;
					if( scs != null )
					{
						openwith = scs ;
						// which stays null here, so a failure on this path is logged and thrown
						// with the bare exception message and no E4579-13 prefix.
						ret = HostCertificateLoader.OpenCredential(Protection, scs) ;
					}
					else
					{
						var cn = X509CommonName ;
						if( cn != null )
						{
							which = $"opening certificate {X509CommonName.Quote()}" ;

							var param = new CredentialParameters()
							{
								UseStore = true,
								UseMachineStore = true,	
								Name= X509CommonName,	
								CertHash = X509CertHash,
							};

							openwith = param;
							ret = Protection.OpenCredential(param);
						}
						else
						{
							which = "no security" ;
							ret = null ;
						}
					}
				}

				// Running without security is allowed. InstallServerCertificate then leaves
				// ServerCertificate unset.
				if( ret == null )
				{
					Warning($"W4508-09: CUBE server security was not configured, run anyway.");
				}
				else
				{
					Trace(Verbose || ShowValidation,  
                         $"M4508-10: using repository credential {ret.UserName.Quote()} [{ret}]",
                         ret.ToDebugString()
						);
				}

				return ret;
			}
			catch( Exception e )
			{
				var m = ( which != null ) ? $"E4579-13: {which} failed: " : "";
				Common.Log.CreateError().WithHeader(m + e.Message).WithFormattedData(openwith).WithExceptionData(e).Submit();
				// A Lazy built with only a factory caches this exception, so every later read of
				// Security throws it again.
				throw new ApplicationException( m + e.Message , e );
			}
		}

		/// <summary>Client certificate manager</summary>
		IClientCertificateManager ValidateClientCertificateManager()
		{
			var ret = new DRATAVEL.Security.ClientCertificateManager();
			// Building the manager builds Dispatcher too, if it was not already built.
			ret.Database = Dispatcher.GetDatabaseAccessor(null);
			ret.Protection = Protection;

			Trace(ShowValidation,$"M4687-03: using [{ret}].");

			return ret;
		}

		public void SetCertificateSource( HostCertificateSource source )
		{
			// Used only when Security is first built and no context was given.
			SecuritySource = source ;
		}

		public void SetSupervisorAccess( IEnumerable<string> names )
		{
			// Names are kept until the dispatcher is built, so setting supervisors does not
			// install the certificate or resolve Security early.
			var list = names.ToArray();
			// UnionWith drops duplicates in the set. The dispatcher still receives every name from
			// this call.
			_supervisornames.UnionWith(list);
			if( _dispatcher.IsValueCreated )
			{
				Dispatcher.SetSupervisorAccess(list);
			}
		}

		public void SetSupervisorNames( string argument )
		{
			// "a, b;c" yields ["a","b","c"]. An empty or all-separator string yields nothing, and
			// nothing changes.
			var se = argument.Split(new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
			if(se.Any() ) 
			{
				Trace(ShowValidation,$"M4931-05: supervisor access granted to {se.Length} names:",se.ToSeparatorList("\n"));
				SetSupervisorAccess(se);
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// Checking IsValueCreated first keeps disposal from building the dispatcher, and with
			// it Security.
			if( _dispatcher.IsValueCreated && ( _dispatcher.Value is IDisposable x ))
			{
				x.Dispose() ;
			}
		}

		protected override void OnBeforeStart()
		{
			// The order is certificate, dispatcher initialization, handler mapping, then the base
			// start. If the dispatcher was already built, the certificate is set and only the
			// trace runs.
			InstallServerCertificate();

			Dispatcher.Initialize() ;
			AddHandlerMapping("/", Handler);
			base.OnBeforeStart();
		}

		protected override void OnAfterStart()
		{
			base.OnAfterStart();
			Trace(true, "M4403-14: CUBE server " + Location + " started.");
		}

		protected override CertificateValidationResult OnValidateClientCertificate(CertificateValidationParameters p)
		{
			CertificateValidationResult ret ;
			
			// The first client certificate check builds the manager, and through it the
			// dispatcher, if neither exists yet.
			if( CCM != null)
			{
				ret = CCM.ValidateCertificate(p) ;
			}
			else
			{
				Warning(true , "W4687-02: CUBE repository CCM unavailable, certificate rejected.");
				ret = null ;
			}
				
			return ret ;
		}

		void SetSecurity( ISecurityContext value ) 
		{
			// Once built, the resolved context is fixed, so a late change is refused instead of
			// being ignored.
			if( _security.IsValueCreated )
			{
				throw new InvalidOperationException("E4508-11: security was already created.");
			}

			_givensecurity = value ;
		}

		void InstallServerCertificate()
		{
			// A certificate already assigned is kept. Security is resolved only when none is set.
			if( ServerCertificate == null && ( Security != null ) )
			{
				var sc = Security.GetX509Certificate2(false);
				if( sc != null )
				{
					ServerCertificate = sc;
				}
				else
				{
					Warning("W4365-17: unable to use [" + Security + "] as a server certificate.");
				}
			}

			if( ServerCertificate is X509Certificate2 c )
			{
				Trace( Verbose || ShowValidation,"M4508-11: using http server certificate " + c.Subject.Quote()	+ " (" + c.GetCertHashString() +  "):"
					);
			}
		}
	}
}
