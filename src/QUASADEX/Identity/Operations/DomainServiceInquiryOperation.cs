/*
 * Finds a service locator for a service within a domain. Execute first builds a domain-qualified
 * service specifier, then searches the target's global assets and takes the first service binding
 * found. Only when no binding exists does it look the domain up through the manager and ask the
 * handle for a locator. When both paths give nothing, Execute raises a ServiceInquiryException,
 * and other non-general errors are wrapped in one. Domain and service are converted lazily and
 * cached, and converting the service may replace the domain argument.
 */
using System;
using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Storage.Locators;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using Common;

namespace QUASADEX.Identity.Operations
{
	internal class DomainServiceInquiryOperation
		: StandardOperation
	{
		private object _argumentdomain;
		private object _argumentservice;
		private DomainSpecifier _domain;
		private DomainServiceSpecifier _domainservice;
		private IDomainManager _manager;

		protected DomainSpecifier Domain => ValidateDomain();

		protected IDomainManager Manager => _manager ?? throw new ArgumentException(message: $"E2179-33: domain-manager required.");

		protected DomainServiceSpecifier Service => ValidateService();

		public DomainServiceInquiryOperation(IExecutionContext ec, OperationJournalWriter journal = null)
			: base(ec, journal)
		{
		}

		public DomainServiceInquiryOperation WithManager(IDomainManager manager)
		{
			_manager = manager;

			return this;
		}

		public DomainServiceInquiryOperation WithDomain(object argument)
		{
			_argumentdomain = argument;

			return this;
		}

		public DomainServiceInquiryOperation WithService(object service)
		{
			_argumentservice = service;

			return this;
		}

		public ServiceLocator Execute()
		{
			ServiceLocator _service;

			try
			{
				ValidateService();

				if (!TryQueryAssetSharing(out _service))
				{
					_service = QueryDomainManifest();
				}

				if (_service == default)
				{
					throw new ServiceInquiryException($"E2179-60: domain " + Domain.Name.Quote() + " service inquiry did not yield any result(s).");
				}
			}
			catch (Exception _e)
			{
				if (_e is IGeneralException)
				{
					throw;
				}
				else
				{
					throw new ServiceInquiryException($"E2179-21: domain " + Domain.Name.Quote() + " service inquiry failed.", _e);
				}
			}
			finally
			{
			}

			return _service;
		}

		private ServiceLocator? QueryDomainManifest()
		{
			ServiceLocator? _location = default;
			// _t holds when a no-wait context encloses this one, when the options set
			// NoDomainWait, or when the service is a storage service. Its negation goes to Lookup,
			// so a storage query outside any no-wait setting still passes false.
			var _t = !(EC.GetContainingContext<IDomainHandleNoWaitContext>() == default && !EC.Options.NoDomainWait) || Service.Specifier is StorageServiceSpecifier;
			var _h = Manager.Lookup(EC, Domain, true, !_t);

			if (_h != default)
			{
				_location = _h.GetServiceLocator(Service.Specifier, null, true);
			}
			else
			{
				// A missing handle only produces a warning here. The null locator that is returned
				// is turned into an error by Execute.
				Warning($"E2145-11: domain " + Domain.Name + " unavailable.");
			}

			return _location;
		}

		private bool TryQueryAssetSharing(out ServiceLocator result)
		{
			result = default;

			// Results that are not service bindings are skipped with a warning. The loop stops at
			// the first binding it finds.
			foreach (var _r in ExecutionTargetAssetExtensions.QueryGlobalAssets(Target, Service))
			{
				if (_r is IServiceBinding _e)
				{
					result = ConvertServiceBindingToServiceLocator(_e);

					break;
				}
				else
					Warning($"W2179-24: global asset result [{_r}] was not used.");
			}

			return result != default;
		}

		private ServiceLocator ConvertServiceBindingToServiceLocator(IServiceBinding element)
		{
			ServiceLocator _so = new();

			_so.EndPoints.AddRange(element.EndPoints);
			_so.Specifiers.Add(element.Service);

			return _so;
		}

		private DomainSpecifier ValidateDomain()
		{
			return _domain = _domain ?? DomainConverter.ConvertToDomainSpecifier(EC, _argumentdomain ?? new DefaultDomainSpecifier());
		}

		private DomainServiceSpecifier ValidateService()
		{
			if (_domainservice == default)
			{
				DomainServiceSpecifier _s;

				switch (_argumentservice)
				{
					case DomainServiceSpecifier _ss:
						_s = _ss;

						break;
					case ServiceSpecifier _ss:
						_s = new DomainServiceSpecifier();
						_s.Domain = Domain;
						_s.Specifier = _ss;

						break;
					// A storage locator carries its own domain name, which becomes an internet
					// domain specifier paired with a storage service specifier.
					case DomainStorageLocator _sl:
						var _ds = _sl;
						_s = new DomainServiceSpecifier();
						_s.Domain = new InternetDomainSpecifier(_ds.Domain);
						_s.Specifier = new StorageServiceSpecifier();

						break;
					default:
						throw new ArgumentException(message: $"E2179-20: unsupported argument [{_argumentservice}].");
				}

				// A domain carried by the service argument overrides the one given to WithDomain.
				// Clearing _domain forces Domain to convert the new argument, and the converted
				// domain is written back into the specifier. When no domain is given anywhere,
				// ValidateDomain falls back to DefaultDomainSpecifier.
				_argumentdomain = _s.Domain ?? _argumentdomain;
				_domain = default;
				_s.Domain = Domain;

				_domainservice = _s;
			}

			return _domainservice;
		}
	}
}
