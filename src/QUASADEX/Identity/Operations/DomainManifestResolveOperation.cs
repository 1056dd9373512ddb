using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QUASADEX.Commands.Identity;
using QUASADEX.Extensions;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Identity;
using QUASADEX.Operations;
using Common;

namespace QUASADEX.Identity.Operations
{
	/// <summary>
	/// Defines the <see cref="DomainManifestResolveOperation" />.
	/// </summary>
	internal class DomainManifestResolveOperation
		: StandardOperation
	{
		#region P

		/// <summary>
		/// Defines the <see cref="Parameters" />.
		/// </summary>
		protected class Parameters
		{
			/// <summary>
			/// Gets or sets the NoWait.
			/// </summary>
			public object NoWait;

			/// <summary>
			/// Gets or sets the Domain.
			/// </summary>
			public object Domain;
		}

		/// <summary>
		/// Gets the p.
		/// </summary>
		private readonly Parameters P = new Parameters();

		#endregion

		#region P.R

		#region X.X.Operation Members

		private IDomainManager _manager;
		private bool _requery;
		/// <summary>
		/// Output selections in the order they were added; each turns into one action, and
		/// duplicates produce duplicate results.
		/// </summary>
		private readonly List<object> _desiredoutput;
		private readonly List<Action> _outputactions;
		private readonly List<object> _results;
		private object _storage;

		#endregion

		#region X.S.Special Members

		private DomainSpecifier _domspec;
		private IDomainHandle _handle;

		#endregion

		#region X.P.Primary Members

		/// <summary>
		/// Lazily resolves and caches the handle on first access.
		/// </summary>
		private IDomainHandle Domain => ValidateHandle();

		#endregion

		#region X.P.Primary Members

		/// <summary>
		/// A missing value counts as false, so waiting is the default.
		/// </summary>
		private bool NoWait => ExpressionConverter.ConvertToBoolean(EC, P.NoWait ?? false);

		private IDomainManager Manager => _manager ?? throw new ArgumentException(message: "E2177-17: domain-manager required.");

		private DomainSpecifier Specifier => ValidateDomainSpecifier();

		#endregion

		#endregion

		#region I

		#region I.C

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="DomainManifestResolveOperation" />
		/// class.
		/// </summary>
		/// <param name="ec">The ec<see cref="IExecutionContext" />.</param>
		/// <param name="journal">The journal<see cref="OperationJournalWriter" />.</param>
		public DomainManifestResolveOperation(IExecutionContext ec, OperationJournalWriter journal = null)
			: base(ec, journal)
		{
			_desiredoutput = new List<object>();
			_outputactions = new List<Action>();
			_results = new List<object>();
		}

		#endregion

		#region I.M

		/// <summary>
		/// The WithManager.
		/// </summary>
		/// <param name="manager">The manager<see cref="IDomainManager" />.</param>
		/// <returns>The <see cref="DomainManifestResolveOperation" />.</returns>
		public DomainManifestResolveOperation WithManager(IDomainManager manager)
		{
			_manager = manager;

			return this;
		}

		/// <summary>
		/// The WithDomain.
		/// </summary>
		/// <param name="argument">The argument<see cref="object" />.</param>
		/// <returns>The <see cref="DomainManifestResolveOperation" />.</returns>
		public DomainManifestResolveOperation WithDomain(object argument)
		{
			P.Domain = argument;

			return this;
		}

		/// <summary>
		/// The WithStorage.
		/// </summary>
		/// <param name="argument">The argument<see cref="object" />.</param>
		/// <returns>The <see cref="DomainManifestResolveOperation" />.</returns>
		public DomainManifestResolveOperation WithStorage(object argument)
		{
			_storage = argument;

			return this;
		}

		/// <summary>
		/// The WithRequery.
		/// </summary>
		/// <param name="argument">The argument<see cref="bool" />.</param>
		/// <returns>The <see cref="DomainManifestResolveOperation" />.</returns>
		public DomainManifestResolveOperation WithRequery(bool argument)
		{
			_requery = argument;

			return this;
		}

		/// <summary>
		/// The WithDesiredOutput.
		/// </summary>
		/// <param name="argument">The argument<see cref="object" />.</param>
		/// <returns>The <see cref="DomainManifestResolveOperation" />.</returns>
		public DomainManifestResolveOperation WithDesiredOutput(object argument)
		{
			if (argument != null)
			{
				_desiredoutput.Add(argument);
			}

			return this;
		}

		/// <summary>
		/// The WithNoWait.
		/// </summary>
		/// <param name="argument">The argument<see cref="object" />.</param>
		/// <returns>The <see cref="DomainManifestResolveOperation" />.</returns>
		public DomainManifestResolveOperation WithNoWait(object argument)
		{
			P.NoWait = argument;

			return this;
		}

		/// <summary>
		/// The Execute.
		/// </summary>
		/// <returns>The <see cref="object" />.</returns>
		public object Execute()
		{
			var _s = new Stopwatch();
			ILogMessageTemplate _m;
			var _e = false;
			var _w = false;

			_m = Log.CreateDebug().WithHeader("M2578-19: domain manifest resolve ...");

			CreateJournal();

			try
			{
				_s.Start();

				// The specifier must be built before the handle, because the lookup without a
				// parent target reads the cached specifier field directly.
				ValidateDomainSpecifier();

				// Output selections are validated before any lookup, so an unsupported selection
				// fails without touching the domain.
				ValidateOutputActions();

				ValidateHandle();

				if (_requery)
				{
					// Requery invalidates the resolved handle so its state is refreshed before
					// outputs are read.
					Domain.Invalidate();
				}

				// Waiting happens only when neither the context options nor this operation opt
				// out.
				_w = !EC.Options.NoDomainWait && !NoWait;

				if (_w)
				{
					try
					{
						// A wait failure is only logged as a warning; the output actions still run
						// against the handle as it is.
						Domain.WaitReady(0);
					}
					catch (Exception _e2)
					{
						Warning($"W2332-06: domain resolve failed to wait for ready state:\n{_e2.ToSummaryString()}");
					}
				}

				foreach (var _a in _outputactions)
				{
					_a();
				}

				_m = _m.WithHeader("M2578-19: domain manifest resolve successful.");
			}
			catch (Exception _e2)
			{
				_e = true;

				_m = _m.WithSeverity(LogSeverity.Error).WithHeader("{0}", $"E2578-20: domain resolve operation failed:\n{_e2.ToSummaryString()}").WithExceptionData(_e2);

				throw;
			}
			finally
			{
				_s.Stop();

				// Slow resolves, over three seconds including the wait, are reported even on
				// success.
				if (_s.Elapsed.TotalSeconds > 3)
				{
					Warning($"M2332-03: domain resolve took {_s.Elapsed.TotalSeconds.ToString("0.000")}s");
				}

				EndJournal(_m, _e);
			}

			if (_results.Any())
			{
				// One result is returned bare; two or more come back as an array in action order,
				// and none gives null.
				return _results.Count == 1 ? _results.First() : _results.ToArray();
			}
			else
			{
				return default;
			}
		}

		/// <summary>
		/// The ValidateHandle.
		/// </summary>
		/// <returns>The <see cref="IDomainHandle" />.</returns>
		private IDomainHandle ValidateHandle()
		{
			if (_handle == default)
			{
				// When a parent target exists it resolves the domain; otherwise the manager is
				// asked directly.
				if (Target.TryGetParentTarget(out var _parent))
				{
					_handle = _parent.ResolveDomain(Specifier);
				}
				else
				{
					_handle = Manager.Lookup(EC, _domspec, true, false);
				}
			}

			return _handle;
		}

		/// <summary>
		/// The ValidateOutputActions.
		/// </summary>
		private void ValidateOutputActions()
		{
			// With no selection the handle alone is returned.
			if (_desiredoutput.Any())
			{
				foreach (var _e in _desiredoutput)
				{
					if (_e is string _s)
					{
						// String selections are matched case-insensitively.
						_s = _s.ToLower();

						switch (_s)
						{
							case "manifest":
								_outputactions.Add(ManifestResultAction);
								break;
							case "trust":
								_outputactions.Add(TrustListResultAction);
								break;
							case "handle":
								_outputactions.Add(ReturnDomainHandle);
								break;
							case "status":
								_outputactions.Add(ReturnDomainStatus);
								break;
							default:
								throw new NotSupportedException($"E2143-30: domain output selection parameter {_s.Quote()} is not supported.");
						}
					}
					else if (_e is Type _t)
					{
						// A type selection matches by assignability: status result types take
						// precedence over handle types.
						if (typeof(DomainStatusResult).IsAssignableFrom(_t))
							_outputactions.Add(ReturnDomainStatus);
						else if (typeof(IDomainHandle).IsAssignableFrom(_t))
							_outputactions.Add(ReturnDomainHandle);
						else
						{
							throw new NotSupportedException($"E2157-35: domain output selection parameter [{_t.Name}] is not supported.");
						}
					}
					else
						throw new NotSupportedException($"E2143-31: domain output selection parameter [{_e}] is not supported.");
				}
			}
			else
				_outputactions.Add(ReturnDomainHandle);
		}

		/// <summary>
		/// The ReturnDomainStatus.
		/// </summary>
		private void ReturnDomainStatus()
		{
			var _status = DomainConverter.ConvertHandleToStatusResult(EC, Domain);

			AddResult(_status);
		}

		/// <summary>
		/// The ManifestResultAction.
		/// </summary>
		private void ManifestResultAction()
		{
			// Reads the cached handle field, which has already been resolved by the time output
			// actions run.
			if (_handle.Manifest == default)
			{
				throw new DomainStatusException($"E2134-35: domain [{Specifier.Name}] manifest unavailable.");
			}

			AddResult(_handle.Manifest);
		}

		/// <summary>
		/// The TrustListResultAction.
		/// </summary>
		private void TrustListResultAction()
		{
			if (_handle.TrustList == default)
			{
				throw new DomainStatusException($"E2134-65: domain [{Specifier.Name}] trust-list unavailable.");
			}

			AddResult(_handle.TrustList);
		}

		/// <summary>
		/// The ReturnDomainHandle.
		/// </summary>
		private void ReturnDomainHandle()
		{
			AddResult(_handle);
		}

		/// <summary>
		/// The ValidateDomainSpecifier.
		/// </summary>
		/// <returns>The <see cref="DomainSpecifier" />.</returns>
		private DomainSpecifier ValidateDomainSpecifier()
		{
			return _domspec = _domspec ?? DomainConverter.ConvertToDomainSpecifier(EC, P.Domain);
		}

		/// <summary>
		/// The AddResult.
		/// </summary>
		/// <param name="result">The result<see cref="object" />.</param>
		private void AddResult(object result)
		{
			// Null results are dropped, so a null handle or status adds nothing to the output.
			if (result != null)
			{
				_results.Add(result);
			}
		}
		#endregion

		#endregion
	}
}
