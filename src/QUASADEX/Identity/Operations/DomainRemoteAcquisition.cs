/*
 * Asks a superior service to acquire a domain, then resolves that domain on the local target.
 * Execute runs a fixed sequence: it converts the domain argument into a specifier, converts the
 * location argument into a service locator, opens a remote session target at that locator, sends a
 * DomainAcquisitionRequest for the domain name, and finally resolves the domain again locally. The
 * remote target is kept in a field so the finally block can dispose it whether the steps succeed
 * or fail. Exceptions that are not IGeneralException are wrapped in DomainAcquisitionException.
 */
using System;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Acquisition;
using QUASADEX.Commands.Session;
using QUASADEX.Configuration.CommandTypeSets;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using Common;

namespace QUASADEX.Identity.Operations
{
	internal class DomainRemoteAcquisition
		: StandardOperation
	{
		private Commands.ServiceLocator _locator;
		private IExecutionTarget _remote;
		private DomainSpecifier _domspec;
		private object _argumentlocator;
		private object _argumentdomain;

		protected string DomainName => Specifier.Name;

		protected DomainSpecifier Specifier => ValidateRequest();

		public DomainRemoteAcquisition(IExecutionContext ec, OperationJournalWriter journal = null)
			: base(ec, journal)
		{
		}

		public DomainRemoteAcquisition WithLocation(object argument)
		{
			_argumentlocator = argument;

			return this;
		}

		public DomainRemoteAcquisition WithDomain(object argument)
		{
			_argumentdomain = argument;

			return this;
		}

		public IDomainHandle Execute()
		{
			IDomainHandle _handle;
			ILogMessageTemplate _message;
			var _verbose = ShowVerbose;

			CreateJournal(GetType().Name);

			_message = Log.CreateDebug().WithHeader($"M2178-42: remote domain acquisition ...");

			try
			{
				ValidateRequest();

				ValidateServiceLocator();

				ConnectSession();

				DoRequest();

				_handle = RequeryDomain();

				_message = _message.WithHeader($"M2178-42: domain {DomainName.Quote()} remote acquisition successful.");
			}
			catch (Exception _e)
			{
				_verbose = _verbose || ShowWarnings;

				_message =
					_message
					.WithSeverity(LogSeverity.Error)
					.WithHeader($"E2127-03: domain {DomainName.Quote()} acquisition at superior failed [{_e.GetType().Name}]:")
					.WithExceptionData(_e);

				// Exceptions from the general family are rethrown unchanged. Any other error is
				// wrapped, with the original kept as the inner exception.
				if (_e is IGeneralException)
				{
					throw;
				}
				else
				{
					throw new DomainAcquisitionException($"E2127-03: domain {DomainName.Quote()} acquisition failed.", _e);
				}
			}
			finally
			{
				if (_remote != default)
				{
					_remote.Dispose();
				}

				EndJournal(_message, _verbose);
			}

			return _handle;
		}

		private Commands.ServiceLocator ValidateServiceLocator()
		{
			if (_locator == default)
			{
				var _a = _argumentlocator ?? throw new ArgumentException(message: $"E2177-22: service locator required.");

				_locator = ServiceLocatorConverter.ConvertToServiceLocator(EC, _a);
			}

			return _locator;
		}

		private DomainSpecifier ValidateRequest()
		{
			if (_domspec == default)
			{
				var _a = _argumentdomain ?? throw new ArgumentException(message: $"E2177-24: domain specifier required.");

				_domspec = DomainConverter.ConvertToDomainSpecifier(EC, _a);

				// Reading Specifier here calls ValidateRequest again. Because _domspec is already
				// assigned, that call returns the cached value instead of converting a second
				// time.
				Journal.Write("DomainRequested", Specifier);
			}

			return _domspec;
		}

		private void ConnectSession()
		{
			SessionConnectCommand _c;

			// The connect command runs inside a setup-option context that is disposed once the
			// command returns. The remote target it yields outlives that context and is disposed
			// at the end of Execute.
			using (var _context = Target.CreateContext(ExecutionOptions.Setup))
			{
				_c = new SessionConnectCommand();

				_c.Location = ValidateServiceLocator();

				_c.ApplicationInterface = typeof(DomainAcquisitionCommandTypeSet);

				_remote = Target.ExecuteExtract<IExecutionTarget>(_c)!;
			}

			Journal.Write("RemoteTarget", _remote);
		}

		private IDomainHandle RequeryDomain()
		{
			var _handle = Target.ResolveDomain(Specifier, true);

			return _handle;
		}

		private void DoRequest()
		{
			var _r = new DomainAcquisitionRequest();

			_r.Domain = _domspec.Name;

			_remote.ExecuteExtract<DomainAcquisitionResponse>(_r, out var _s);

			// A missing response fails the same way as a response whose DomainExists is false.
			if (!(_s?.DomainExists ?? false))
			{
				throw new DomainAcquireException($"E2162-06: remote domain acquisition failed.");
			}
		}
	}
}
