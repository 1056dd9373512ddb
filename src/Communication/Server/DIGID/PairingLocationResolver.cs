using System;
using System.Collections.Generic;
using System.Linq;

using QUASADEX;
using QUASADEX.Interfaces;
using QUASADEX.Converter;
using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Content;
using QUASADEX.Extensions;
using QUASADEX.StereoTypes;

using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Handles;
using Common;
using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Commands;

using Newtonsoft.Json;

namespace Communication.Server.DIGID
{
	/// <summary>
	/// Resolves a pairing identifier into an inviter and service locators. The lists only grow and
	/// are never cleared, so reusing an instance accumulates locators and providers across calls.
	/// </summary>
	public class PairingLocationResolver : IPairingLocationResolver
	{
		readonly List<ServiceLocator> _locators;
		readonly List<string> _commonproviders;
		readonly List<OpenIdentityProviderProposal> _providers;
		string _hostname;

		protected IExecutionTarget Target { get; }
		
		/// <summary>
		/// Gets the Inviter.
		/// </summary>
		public OpenIdentityInvitation Inviter { get; private set; }
		
		/// <summary>
		/// Gets the list of locators.
		/// </summary>
		public IEnumerable<ServiceLocator> Locators { get { return _locators; }}
		
		/// <summary>
		/// Gets the common providers considered for any session.
		/// </summary>
		public IEnumerable<string> CommonProviders { get { return _commonproviders; }}
		
		/// <summary>
		/// Gives a list of providers considered for any session.
		/// </summary>
		public IEnumerable<OpenIdentityProviderProposal> Providers { get { return _providers; }}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PairingLocationResolver"/> class.
		/// </summary>
		/// <param name="target">Cloud Fabric Services target.</param>
		public PairingLocationResolver(IExecutionTarget target)
		{
			this.Target = target;
			
			_locators = new List<ServiceLocator>();
			_commonproviders = new List<string>();
			_providers = new List<OpenIdentityProviderProposal>();
		}
		
		/// <summary>
		/// Gets a value indicating whether this <see cref="PairingLocationResolver"/> is verbose.
		/// </summary>
		/// <value>Returns <c>true</c> if verbose, otherwise <c>false</c>.</value>
		protected bool Verbose { get { return ClassTrace.IsTraceEnabled(typeof(PairingLocationResolver)); }}
		
		/// <summary>
		/// Warnings the specified message.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="data">Data.</param>
		protected void Warning(string message, params object[] data)
		{
			Log
			.CreateWarning()
			.WithHeader(message)
			.WithData(data)
			.Submit();
		}

		/// <summary>
		/// This resolves a pairing identifier into the invitation and
		/// service locators of the service provider.
		/// </summary>
		/// <remarks>
		/// identifer example: vmi://service/full/domain/cname/tcp/port
		/// </remarks>
		public PairingLocationResolver QueryIdentifierPairingInfo(string identifier)
		{
			/// E2108-01: Check for the localhost case first.
			if (identifier == "localhost")
			{
				// The host name must be set before any invitation is built, because RedirectURL
				// and CancelURL are made from it.
				this.SetHostName(identifier);

				this.Inviter = this.CreateLocalhostInvitation(identifier);
            }
			/// E2108-02: Check for a host name second.
			else if (NameValidation.ValidateHostName(identifier))
			{
				this.SetHostName(identifier);

				this.GetDomainInfo(identifier);
			}
			/// E2108-03: Call is specified with a path
			else if (identifier.Contains('/'))
			{
				// if we find a string with a slash, we'll say it is a host name
				// and pointer to a api, eg: "host.domain.ext/oidc/service/token/callback"
				this.SetHostName(identifier);

                this.Inviter = this.CreateLocalhostInvitation(identifier);
			}
			/// E2108-04: Otherwise fault the request completely.
			else
			{
				throw new ArgumentException(
					"E2107-22: PLR argument "+identifier.Quote()+" was not accepted as a pairing identifier.");
			}

			if(this.Verbose)
			{
				Log.Highlight(
					"M2160-23: pairing location {0} resolved:\n{1}", 
					identifier.Quote(), 
					JsonConvert.SerializeObject(this.Inviter, Formatting.Indented));
			}

            return this;
		}
		
		/// <summary>
		/// Sets the name of the host from the resolved identifier.
		/// </summary>
		void SetHostName(string identifier)
		{
	        _hostname = identifier;
		}

		/// <summary>
		/// Creates a localhost invitation.
		/// </summary>
		/// <returns>The localhost invitation.</returns>
		/// <param name="identifier">Identifier.</param>
		OpenIdentityInvitation CreateLocalhostInvitation(string identifier)
		{
			var invite = new OpenIdentityInvitation
			{
				RoleHeading = "OpenIdentitySessionInviter".ToResourceIdentifier(),
				
				Identifier = identifier,
				
				Display = DigitalIdentityPanelFactory.BuildLocalHostDisplay()
			};
			
			// Both URLs always use https, whatever form the identifier came in.
			invite.RedirectURL = "https://" + this._hostname + "/token";
			
			invite.CancelURL = "https://" + this._hostname + "/";

			return invite;
		}
		
		/// <summary>
		/// Creates the default invitation.
		/// </summary>
		/// <returns>The default invitation.</returns>
		/// <param name="domain">Domain.</param>
		OpenIdentityInvitation CreateDefaultInvitation(IDomainHandle domain)
		{
			var invite = new OpenIdentityInvitation
			{
				RoleHeading = "OpenIdentitySessionInviter".ToResourceIdentifier(),
				
				Identifier = domain.Name,
				
				Display = DigitalIdentityPanelFactory.BuildDefaultHostDisplay(domain)
			};
			
			invite.RedirectURL = "https://" + this._hostname + "/token";
			
			invite.CancelURL = "https://" + this._hostname + "/";

			return invite;
		}

		/// <summary>
		/// This reads the protocol element from the domain manifest and updates the invitation.
		/// </summary>
		/// <remarks>
		/// The domain manifest's attribute table can contain some records describing the configuration
		/// of the local environment. The following are supported:
		/// <list type="bullet">
		/// <item>quasadex:openid:AcceptCommonProviderDelegation</item>
		/// <item>quasadex:digid:InviterDisplayPanel</item>
		/// </list>
		/// </remarks>
		void GetDomainInfo(string identifier)
		{
			// The default invitation must exist before the display panel attribute can replace its
			// Display, so the domain is resolved and the invitation built first.
			var domain = this.Target.ResolveDomain(identifier, false, false);

			// Use service specifiers to obtain important services that are provisioned by the host.
			_locators.Add(domain.GetServiceLocator(new IdentityServiceSpecifier()));
			
			this.Inviter = this.CreateDefaultInvitation(domain);
			
            // Look for a common provider polcy setting in the domain record.
            var cprovider = GetAttribute(domain, "quasadex:openid:AcceptCommonProviderDelegation") as string;
            // Only a string value is read here. Any other attribute type is skipped, even though
            // ValidateProviderNameList also accepts string lists.
            if(null!=cprovider)
            {
				// E2114-25: Setup an array of identity providers allowed delegation.
				_commonproviders.AddRange(this.
				ValidateProviderNameList(cprovider));
            }
            
			// E2115-22: Use the domain publication to initialize the inviter's local display panel.
			var displaypanel = GetAttribute(domain, "quasadex:digid:InviterDisplayPanel");

			if (null != displaypanel)
			{
				// A panel that cannot be used or downloaded yields null, which keeps the default
				// display built from the domain.
				this.Inviter.Display = ValidateDisplayPanel(displaypanel, domain) ?? this.Inviter.Display;
			}
			else
			{
				Warning("W2745-03: PLR domain "+domain.Name.Quote()+" attribute "+"quasadex:digid:InviterDisplayPanel".Quote()+" was not specified.");
			}
		}
		
		HtmlContentSpecifier ValidateDisplayPanel(object panel, IDomainHandle domain)
		{
			if(null == panel)
				return null;
			
			// look for a specifier HTML-shelled
			if(panel is HtmlContentSpecifier)
			{
				return panel as HtmlContentSpecifier;
			}
			// else see if it is a url
			if(panel is UrlContentSpecifier)
			{
				var url = (panel as UrlContentSpecifier).URL;
				// The URL may be held as a Uri or as a string. Any other type gives null and no
				// download is tried.
				var sh = (url as Uri)?.OriginalString ?? url as string;
				
				if(null != sh)
				{
					return DownloadDisplayPanel(sh, domain);
				}
			}
					
			return null;
		}

		/// <summary>
		/// Gets a the attribute for this record.
		/// </summary>
		/// <returns>value</returns>
		/// <param name="domain">attribute table is provided by the manifest.</param>			
		/// <param name="key">string</param>
		/// <param name="optional">optional defaults to true, so an exception will not be thrown is the attribute is not found.</param>
		object GetAttribute(IDomainHandle domain, string key, bool optional=true)
		{
			return domain
			.Manifest
			.GetAttribute(key, optional);
		}

		/// <summary>
		/// Gets the list of providers.
		/// </summary>
		/// <value>The list of providers.</value>
		IEnumerable<string> ValidateProviderNameList(object argument)
		{
			// A string takes two passes: first it is split on comma, semicolon and space into an
			// array, then that array is returned as a list. "a, b;c" gives a, b, c, and an empty
			// string gives an empty list. Null or any other type throws.
			while (true)
			{
				if (argument is string)
				{
					argument = (argument as String).Split(new[] {',', ';', ' '}, StringSplitOptions.RemoveEmptyEntries);
				}
				else
				if (argument is IEnumerable<string>)
				{
					return (argument as IEnumerable<string>).ToList();
				}
				else
				{
					throw new ArgumentException("E2111-15: unable to process ["+argument+"].");
				}
			}
		}
		
		/// <summary>
		/// Downloads the HTML display panel.
		/// </summary>
		/// <param name="url">URL to download.</param>
		/// <param name="domain">Domain.</param>
		/// <returns>HTML content.</returns>
		HtmlContentSpecifier DownloadDisplayPanel(string url, IDomainHandle domain)

		{
			// Every failure, including an unsupported content format, is logged as a warning and
			// returns null, so a broken panel never fails the resolution.
			try
			{
				// Create an execution context to perform operations on the local fabric.
				using (var context = this.Target.CreateContext())
				{
					// Refer to a URL using a URL specifier.
					var specifierrefire = new UrlContentSpecifier{URL = new Uri(url)};

					// Flatten the specifier using the context.
					var specifierflat = CommonConverters.PublicationConverter.ConvertToPublicationItem(context, specifierrefire);

					// Only HTML content is accepted after the specifier is converted.
					if (specifierflat is HtmlContentSpecifier)
					{
						return specifierflat as HtmlContentSpecifier;
					}

					throw new NotSupportedException("W2752-07: pairing locator did not support display panel content format ["+specifierflat+"].");
				}
			}
			catch (Exception x)
			{
				Log.Warning(
			        "R2752-10: pairing locator display panel error:\n{0}",x.
			        ToSummaryString());
			        
				return null;
			}
		}
	}
}
