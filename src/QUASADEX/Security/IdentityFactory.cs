/*
 * Builds principal handles for identities, either from certificates held in a key store or through
 * a remote identity service. The local path looks a certificate up by name and registers it. When
 * no certificate exists, it creates a self-signed one if forced or if the locator is local or
 * temporary. The hosted path authenticates with a device principal that must hold a private key,
 * then connects to the service and wraps the connection in a remote principal handle. When no key
 * store is passed, one is selected for the locator, and all commands run against the Target and EC
 * inherited from the base operation.
 */
using System;
using System.Linq;
using QUASADEX.Interfaces;
using QUASADEX.Handles;
using QUASADEX.Extensions;
using QUASADEX.Operations;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using QUASADEX.Exceptions;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Configuration;
using QUASADEX.Configuration.CommandTypeSets;
using QUASADEX.Serialization;
using QUASADEX.Commands;
using Common;

using Security;
using Security.Interfaces.KeyStores;

namespace QUASADEX.Security
	{
	public class IdentityFactory : StandardOperation
		{
		public IdentityFactory(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
			{
			}

		public IPrincipalHandle CreatePrincipalHandle(IKeyStoreHandle ks, ICertificate cert)
			{
			KeyStorePrincipalHandle handle = new KeyStorePrincipalHandle(Target, ks, cert);

			EC.Collect(handle, CollectOptions.Current);

			handle.Initialize();

			return handle;
			}


		public IPrincipalHandle CreatePrincipal(DirectIdentityLocator locator, IKeyStoreHandle ks = null, bool forcecreate = false)
			{
			ks = ValidateKeyStore(ks, locator);

			IPrincipalHandle result;
			// Here the lookup is obtained as a service of the key store, whereas the hosted path
			// casts the key store itself to the lookup interface.
			ICertificate cert = ks.GetService<IKeyStoreCertificateLookup>().GetCertificateForName(this.EC, locator);

			if (cert != null)
				{
				IdentityRegisterCommand register = new IdentityRegisterCommand();
				register.Argument = cert;
				register.KeyStore = ks;

				Target.ExecuteExtract(register, out result);

				Log.Debug("[CreatePrincipal] already exists.");
				}
			else if (forcecreate || ShouldCreateSelfSignedCertificateForLocator(locator))
				{
				// Reached only when no certificate exists; the new self-signed certificate's
				// primary name is the locator name converted to a string.
				KeyStoreCreateSelfSignedCertificateCommand nc = new KeyStoreCreateSelfSignedCertificateCommand();
				nc.PrimaryName = ExpressionConverter.ConvertToString(EC, locator.Name);
				nc.KeyStore = ks;
				nc.KeyLabel = locator.KeyLabel;

				Target.ExecuteExtract(out result, nc);
				}
			else
				{
				throw new CertificateUnavailableException("E2024-08: requested certificate is not available.");
				}


			return result;
			}

		public IPrincipalHandle CreateHostedPrincipalClient(HostedIdentityLocator locator, IKeyStoreHandle ks = null)
			{
			string requestedname;
			ISecurityPrincipal device;
			ServiceLocator servicelocator;

			// The requested name starts as the locator name; an explicit one replaces it below.
			requestedname = ExpressionConverter.ConvertToString(EC, locator.Name);

			// Only the first service locator matching IdentityServiceSpecifier is used; a null
			// Services list and no match both end in the exception below.
			servicelocator = locator.Services == null ? null : ServiceLocatorConverter.SelectService(locator.Services, typeof(IdentityServiceSpecifier)).FirstOrDefault();

			if (servicelocator == null)
				{
				throw new ServiceUnavailableException("E2329-06: hosted identity [" + locator + "] service locator unavailable, provide an [IdentityServiceSpecifier].");
				}

			// Handle authentication argument

			object auth = locator.Authentication;

			// With no authentication object, the device certificate is found by name in the key
			// store and loaded; otherwise the object itself must already be a security principal.
			if (auth == null)
				{
				// Load certicate by name

				ks = ValidateKeyStore(ks, locator);
				IKeyStoreCertificateLookup lookup = ks as IKeyStoreCertificateLookup;

				if (lookup == null)
					{
					throw new NotSupportedException("E2020-06: key-store [" + ks + "] does not support lookup interface.");
					}

				ICertificate deviceholder = lookup.GetCertificateForName(EC, locator);

				if (deviceholder == null)
					{
					throw new CertificateUnavailableException("E2024-13: device certificate not found, please request a certificate.");
					}


				CertificateLoadCommand load = new CertificateLoadCommand();

				load.Certificate = deviceholder;
				load.KeyStore = ks;

				device = Target.ExecuteExtract<ISecurityPrincipal>(load);

				// The loaded certificate's UPN must equal the locator name, so the lookup cannot
				// hand back another identity.
				if (requestedname != device.Certificate.UPN)
					{
					throw new InvalidOperationException("E2625-15: unexpected name mismatch.");
					}

				}
			else
				{
				// Check if device is someone
				if (auth is ISecurityPrincipal asp)
					{
					device = asp;
					}
				else
					{
					throw new ArgumentException("E2128-06: cannot use [" + locator + "] for authentication.");
					}
				}

			// Both branches meet here, so a principal passed in as authentication is held to the
			// same private-key rule as one loaded from the store.
			if (!device.HasPrivateKey)
				{
				throw new ArgumentException("E2625-16: certificate [" + device + "] private key required.");
				}

			// The override is applied only after the UPN check, so that check compares against the
			// locator name, not NameRequested.
			if (!String.IsNullOrWhiteSpace(locator.NameRequested))
				{
				requestedname = locator.NameRequested;
				}

			return CreateRemotePrincipalHandle(device, servicelocator, requestedname);
			}

		public IPrincipalHandle CreateRemotePrincipalHandle(ISecurityPrincipal device, ServiceLocator locator, string requestedname)
			{
			// The device principal authenticates the connection, which is opened for the security
			// command type set.
			IExecutionTarget resource = Target.ConnectTarget(locator, device, nameof(SecurityCommandTypeSet));

			// Create remote authority interface

			ObjectFactory.CreateInstance(out IRemotePrincipalHandle handle, Target, resource, device, requestedname);

			// Initialize returns the handle to use, which replaces the one the object factory
			// created.
			handle = handle.Initialize();

			return handle;
			}

		private IKeyStoreHandle ValidateKeyStore(IKeyStoreHandle ks, IdentityLocator locator)
			{
			// A key store passed in is kept; otherwise the factory selects one for the locator.
			ks = ks ?? new KeyStoreHandleFactory(EC, null).SelectKeyStore(locator);

			return ks;
			}

		// Test if a missing certifidate should be created automatically for the locator

		private bool ShouldCreateSelfSignedCertificateForLocator(IdentityLocator locator)
			{
			// LocalIdentityLocator

			if ( locator is LocalIdentityLocator)
				{
				return true;
				}
			// TemporaryIdentityLocator
			else if (locator is TemporaryIdentityLocator)
				{
				return true;
				}
			else
				{
				return false;
				}
			}
		}
	}
